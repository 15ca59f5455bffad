/*
 * Wraps a serial port and cuts its incoming bytes into frames by silence. Init opens the line at
 * 8N1 and hooks DataReceived, which appends bytes to a shared buffer and restarts a one-shot
 * timer. When FrameGap milliseconds pass with no new bytes, EndFrame hands the buffered bytes to
 * FrameReceived as one frame. TransmitBytes opens the port on demand, and Disconnect closes it and
 * disposes the timer. GetDisconnectedPorts hands out one shared object per port name.
 */
using Pelbemex.GarleDor.Hardware.Filtering;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Runtime.Serialization;
using System.Threading;

namespace Pelbemex.GarleDor.Hardware.Ports
{
    /// <summary>
    /// A serial port of this machine. A frame ends when the line stays quiet for FrameGap
    /// milliseconds.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://www.pelbemex.example/Pelbemex.GarleDor.Hardware.Ports")]
    public class ComPort : IPort
    {
        /// <summary>
        /// One object per port name, because port interfaces share a port by reference.
        /// </summary>
        private static readonly Dictionary<string, ComPort> portsByName = new Dictionary<string, ComPort>();

        /// <summary>
        /// Null before Init and after Disconnect; IsConnected reads it.
        /// </summary>
        [NonSerialized]
        private SerialPort serialPort;
        [NonSerialized]
        private Timer frameTimer;
        /// <summary>
        /// Filled on the serial port's event thread and emptied on the timer's thread, so both lock
        /// it.
        /// </summary>
        [NonSerialized]
        private List<byte> buffer;

        [field: NonSerialized]
        public event EventHandler<FrameReceivedArgs> FrameReceived;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public ComPort(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// The machine's serial ports that no interface has connected.
        /// </summary>
        public static List<IPort> GetDisconnectedPorts()
        {
            List<IPort> ports = new List<IPort>();
            // Held across the lookup and insert so two callers never create two objects for one
            // name.
            lock (portsByName)
            {
                foreach (string name in SerialPort.GetPortNames())
                {
                    ComPort port;
                    if (!portsByName.TryGetValue(name, out port))
                    {
                        port = new ComPort(name);
                        portsByName[name] = port;
                    }
                    // A reused object that is open is left out of the list.
                    if (!port.IsConnected)
                    {
                        ports.Add(port);
                    }
                }
            }
            return ports;
        }

        public Dictionary<string, string> Filters { get; set; } = new Dictionary<string, string>();
        public CompatibliltyFilter CFilter { get; set; }
        [DataMember]
        public string Name { get; set; }
        public string FriendlyName { get; set; }
        public string Details { get; set; }
        public string Id { get; set; }
        public int BaudRate { get; set; } = 9600;
        public int FrameGap { get; set; } = 5;
        public bool IsBusy { get; set; }

        public bool IsConnected
        {
            get { return this.serialPort != null && this.serialPort.IsOpen; }
        }

        public void Init()
        {
            if (this.IsConnected)
            {
                return;
            }
            // The buffer and timer exist before Open, so a DataReceived that fires at once finds
            // them.
            this.buffer = new List<byte>();
            this.frameTimer = new Timer(this.EndFrame);
            this.serialPort = new SerialPort(this.Name, this.BaudRate, Parity.None, 8, StopBits.One);
            this.serialPort.DataReceived += this.SerialPort_DataReceived;
            this.serialPort.Open();
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsConnected"));
        }

        public void TransmitBytes(byte[] data, int timeout)
        {
            // Init returns at once when the port is open, so each send opens a closed port first.
            this.Init();
            this.serialPort.WriteTimeout = timeout;
            this.serialPort.Write(data, 0, data.Length);
        }

        public void Reconnect()
        {
            this.Disconnect();
            this.Init();
        }

        public void Disconnect()
        {
            if (this.serialPort != null)
            {
                this.serialPort.DataReceived -= this.SerialPort_DataReceived;
                this.serialPort.Close();
                this.serialPort = null;
                // A later Init makes a new timer and buffer, so this one is not reused.
                this.frameTimer.Dispose();
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsConnected"));
            }
        }

        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort port = (SerialPort)sender;
            // Only the bytes already waiting are taken; read may come back smaller, so only read
            // bytes are copied.
            byte[] data = new byte[port.BytesToRead];
            int read = port.Read(data, 0, data.Length);
            lock (this.buffer)
            {
                for (int i = 0; i < read; i++)
                {
                    this.buffer.Add(data[i]);
                }
            }
            // Each chunk pushes the deadline out again: bytes at 0 ms and 3 ms with FrameGap 5 end
            // the frame near 8 ms.
            this.frameTimer.Change(this.FrameGap, Timeout.Infinite);
        }

        private void EndFrame(object state)
        {
            byte[] frame;
            lock (this.buffer)
            {
                frame = this.buffer.ToArray();
                this.buffer.Clear();
            }
            // A tick with nothing buffered raises no event.
            if (frame.Length > 0)
            {
                this.FrameReceived?.Invoke(this, new FrameReceivedArgs(frame));
            }
        }
    }
}
