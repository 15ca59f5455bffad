/*
 * Connects to a Modbus TCP server and splits the byte stream into frames by the MBAP length field.
 * Init opens the connection and starts a background reader that reads one frame at a time and
 * raises FrameReceived for each on its own thread. TransmitBytes connects on demand and writes.
 * Disconnect closes the client, which makes the reader's pending read fail and ends that thread.
 */
using Pelbemex.GarleDor.Hardware.DataFraming;
using Pelbemex.GarleDor.Hardware.Filtering;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Threading;

namespace Pelbemex.GarleDor.Hardware.Ports
{
    /// <summary>
    /// A TCP client to a Modbus TCP server. The MBAP header's length delimits each frame.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://www.pelbemex.example/Pelbemex.GarleDor.Hardware.Ports")]
    public class TcpPort : IPort
    {
        [NonSerialized]
        private TcpClient client;
        /// <summary>
        /// The reader gets this stream as its argument, so clearing the field does not stop it;
        /// closing the client does.
        /// </summary>
        [NonSerialized]
        private NetworkStream stream;

        [field: NonSerialized]
        public event EventHandler<FrameReceivedArgs> FrameReceived;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public TcpPort(IPAddress ip, int port)
        {
            this.Ip = ip.ToString();
            this.Port = port;
            // Name is the address and port joined by a colon.
            this.Name = this.Ip + ":" + port;
        }

        [DataMember]
        public string Ip { get; set; }
        [DataMember]
        public int Port { get; set; }
        public Dictionary<string, string> Filters { get; set; } = new Dictionary<string, string>();
        public CompatibliltyFilter CFilter { get; set; }
        [DataMember]
        public string Name { get; set; }
        public string FriendlyName { get; set; }
        public string Details { get; set; }
        public string Id { get; set; }
        public bool IsBusy { get; set; }

        public bool IsConnected
        {
            get { return this.client != null && this.client.Connected; }
        }

        public void Init()
        {
            if (this.IsConnected)
            {
                return;
            }
            this.client = new TcpClient();
            this.client.Connect(IPAddress.Parse(this.Ip), this.Port);
            this.stream = this.client.GetStream();
            // Background, so an open connection never keeps the process alive; each Init that
            // connects starts its own reader.
            Thread reader = new Thread(this.ReadFrames) { IsBackground = true };
            reader.Start(this.stream);
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsConnected"));
        }

        public void TransmitBytes(byte[] data, int timeout)
        {
            this.Init();
            // The timeout is in milliseconds and bounds only the write; the wait for the reply is
            // Exchange's.
            this.stream.WriteTimeout = timeout;
            this.stream.Write(data, 0, data.Length);
        }

        public void Reconnect()
        {
            this.Disconnect();
            this.Init();
        }

        public void Disconnect()
        {
            if (this.client != null)
            {
                // Closing the client ends the reader thread through its catch.
                this.client.Close();
                this.client = null;
                this.stream = null;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsConnected"));
            }
        }

        private void ReadFrames(object state)
        {
            NetworkStream s = (NetworkStream)state;
            try
            {
                while (true)
                {
                    // Read first: a frame goes to the handlers attached when it arrives.
                    byte[] frame = ReadFrame(s);
                    // Raised on the reader thread; a frame that arrives with no handler attached
                    // is dropped.
                    this.FrameReceived?.Invoke(this, new FrameReceivedArgs(frame));
                }
            }
            catch (Exception)
            {
                // The connection was closed.
            }
        }

        /// <summary>
        /// Reads one Modbus TCP frame, the MBAP header's length telling where it ends.
        /// </summary>
        public static byte[] ReadFrame(Stream s)
        {
            byte[] header = ReadExactly(s, ModbusTcpFraming.HeaderLength - 1);
            // Header bytes 4 and 5 are the big-endian count of bytes still to come: 0x00 and 0x06
            // mean six more.
            byte[] rest = ReadExactly(s, (header[4] << 8) | header[5]);
            byte[] frame = new byte[header.Length + rest.Length];
            Array.Copy(header, frame, header.Length);
            Array.Copy(rest, 0, frame, header.Length, rest.Length);
            return frame;
        }

        /// <summary>
        /// Reads count bytes, or throws when the stream ends first.
        /// </summary>
        private static byte[] ReadExactly(Stream s, int count)
        {
            // A count of zero returns an empty array without reading.
            byte[] data = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = s.Read(data, read, count - read);
                // Zero means the peer closed the connection; the exception stops the reader loop.
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return data;
        }
    }
}
