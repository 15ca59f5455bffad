using Pelbemex.GarleDor.Hardware.DataFraming;
using Pelbemex.GarleDor.Hardware.DataFraming.Requests;
using Pelbemex.GarleDor.Hardware.Filtering;
using Pelbemex.GarleDor.Hardware.Ports;
using Pelbemex.GarleDor.Hardware.Sensors;
using Pelbemex.GarleDor.Hardware.Sensors.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;

namespace Pelbemex.GarleDor.Hardware.PortInterfaces
{
    /// <summary>
    /// Talks Modbus RTU to the sensors on one port. Connect starts a worker that cycles the
    /// registered sensors: it writes their Pending properties and reads their temperatures.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://www.pelbemex.example/Pelbemex.GarleDor.Hardware.PortInterfaces", IsReference = true)]
    [KnownType(typeof(TcpClientPortInterface))]
    public class PortInterface : INotifyPropertyChanged
    {
        private static readonly ModbusFraming rtuFraming = new ModbusRtuFraming();

        private string id;

        [NonSerialized]
        private IPort port;
        [NonSerialized]
        private PortStats statistics;
        [NonSerialized]
        private List<Sensor> registeredSensors;
        [NonSerialized]
        private Thread worker;
        [NonSerialized]
        private volatile bool running;
        [NonSerialized]
        private ushort transactionId;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Counts of the traffic on this interface.
        /// </summary>
        [Serializable]
        public class PortStats : INotifyPropertyChanged
        {
            [field: NonSerialized]
            public event PropertyChangedEventHandler PropertyChanged;

            public int Requests { get; private set; }
            public int Replies { get; private set; }
            public int Errors { get; private set; }
            public int Timeouts { get; private set; }

            public void CountRequest()
            {
                this.Requests++;
                this.RaisePropertyChanged("Requests");
            }

            public void CountReply()
            {
                this.Replies++;
                this.RaisePropertyChanged("Replies");
            }

            public void CountError()
            {
                this.Errors++;
                this.RaisePropertyChanged("Errors");
            }

            public void CountTimeout()
            {
                this.Timeouts++;
                this.RaisePropertyChanged("Timeouts");
            }

            public void ResetAllStats()
            {
                this.Requests = 0;
                this.Replies = 0;
                this.Errors = 0;
                this.Timeouts = 0;
                this.RaisePropertyChanged("Requests");
                this.RaisePropertyChanged("Replies");
                this.RaisePropertyChanged("Errors");
                this.RaisePropertyChanged("Timeouts");
            }

            private void RaisePropertyChanged(string propName)
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
            }
        }

        [DataMember]
        public string Id
        {
            get { return this.id; }
            set
            {
                this.id = value;
                this.RaisePropertyChanged("Id");
            }
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int SensorCap { get; set; }

        /// <summary>
        /// Milliseconds to wait for a reply.
        /// </summary>
        [DataMember]
        public int Timeout { get; set; } = 500;

        [DataMember]
        public Dictionary<string, string> Filters { get; set; } = new Dictionary<string, string>();

        [DataMember]
        public CompatibliltyFilter CFilter { get; set; }

        [DataMember]
        public ObservableCollection<Sensor> Sensors { get; set; } = new ObservableCollection<Sensor>();

        /// <summary>
        /// The port is not saved: a loaded or cloned interface starts on "None".
        /// </summary>
        public IPort Port
        {
            get
            {
                if (this.port == null)
                {
                    this.port = new EmptyPort();
                }
                return this.port;
            }
            set
            {
                this.port = value;
                this.RaisePropertyChanged("Port");
            }
        }

        public PortStats Statistics
        {
            get
            {
                if (this.statistics == null)
                {
                    this.statistics = new PortStats();
                }
                return this.statistics;
            }
        }

        public bool IsConnected
        {
            get { return this.running; }
        }

        protected virtual ModbusFraming Framing
        {
            get { return rtuFraming; }
        }

        private List<Sensor> RegisteredSensors
        {
            get
            {
                if (this.registeredSensors == null)
                {
                    this.registeredSensors = new List<Sensor>();
                }
                return this.registeredSensors;
            }
        }

        /// <summary>
        /// Puts a sensor into the cycle. A sensor that has left Sensors is passed over.
        /// </summary>
        public void RegisterConnectRequest(Sensor sensor)
        {
            sensor.PortInterface = this;
            lock (this.RegisteredSensors)
            {
                if (!this.RegisteredSensors.Contains(sensor))
                {
                    this.RegisteredSensors.Add(sensor);
                }
            }
        }

        /// <summary>
        /// Adds a sensor, giving it its Id and, unless its address is fixed, the lowest free
        /// address from 1. sensors is the list that shows this interface's sensors.
        /// </summary>
        public Sensor AddSensor(Sensor sensor, ObservableCollection<Sensor> sensors)
        {
            if (!(sensor is FixedAddressSensor))
            {
                long address = 1;
                while (this.Sensors.Any(s => s.SlaveAddress == address))
                {
                    address++;
                }
                sensor.SlaveAddress = address;
            }
            this.Sensors.Add(sensor);
            if (sensors != null && sensors != this.Sensors)
            {
                sensors.Add(sensor);
            }
            sensor.Id = this.Id + this.Sensors.Count;
            this.RegisterConnectRequest(sensor);
            return sensor;
        }

        /// <summary>
        /// Opens the port and starts the worker. Does nothing on "None" or when already connected.
        /// </summary>
        public virtual void Connect()
        {
            if (this.running || this.Port is EmptyPort)
            {
                return;
            }
            try
            {
                this.Port.Init();
            }
            catch (Exception e)
            {
                this.Statistics.CountError();
                Console.WriteLine("Couldn't open port " + this.Port.Name + ": " + e.Message);
                return;
            }
            this.running = true;
            this.worker = new Thread(this.Cycle) { IsBackground = true };
            this.worker.Start();
            this.RaisePropertyChanged("IsConnected");
        }

        /// <summary>
        /// Stops the worker; the port itself stays open for other interfaces.
        /// </summary>
        public virtual void Disconnect()
        {
            this.running = false;
            if (this.worker != null && this.worker != Thread.CurrentThread)
            {
                this.worker.Join();
            }
            this.worker = null;
            this.RaisePropertyChanged("IsConnected");
        }

        /// <summary>
        /// Reads the given properties of a sensor now, when connected.
        /// </summary>
        public void LoadValues(Sensor sensor, List<BaseProperty> properties)
        {
            if (!this.running)
            {
                return;
            }
            foreach (BaseProperty p in properties.Select(x => Source(sensor, x)).Distinct().ToList())
            {
                this.ReadProperty(sensor, p, false);
            }
        }

        /// <summary>
        /// A property linked into a StatusProperty lives in the status register's bits, so it
        /// is read through that StatusProperty, as it is written.
        /// </summary>
        private static BaseProperty Source(Sensor sensor, BaseProperty property)
        {
            StatusProperty status = sensor.Capabilities.SelectMany(c => c.Properties).OfType<StatusProperty>()
                .FirstOrDefault(sp => sp.Items != null && sp.Items.Any(i => i.LinkedProp == property));
            return status ?? property;
        }

        private void Cycle()
        {
            while (this.running)
            {
                Stopwatch watch = Stopwatch.StartNew();
                List<Sensor> sensors;
                lock (this.RegisteredSensors)
                {
                    sensors = this.RegisteredSensors.Where(s => this.Sensors.Contains(s)).ToList();
                }
                foreach (Sensor s in sensors)
                {
                    if (!this.running)
                    {
                        break;
                    }
                    this.Poll(s);
                }
                while (this.running && watch.ElapsedMilliseconds < 1000)
                {
                    Thread.Sleep(10);
                }
            }
        }

        private void Poll(Sensor sensor)
        {
            this.WritePending(sensor);
            bool answered = sensor.Temperature == null || this.ReadProperty(sensor, sensor.Temperature, true);
            foreach (var alarm in sensor.Alarms)
            {
                if (answered && alarm.RefProperty != null && alarm.RefProperty != sensor.Temperature)
                {
                    answered = this.ReadProperty(sensor, Source(sensor, alarm.RefProperty), true);
                }
            }
            if (sensor.IsAttached != answered)
            {
                sensor.IsAttached = answered;
            }
            if (sensor.IsError == answered)
            {
                sensor.IsError = !answered;
            }
        }

        /// <summary>
        /// Writes every Pending property. A StatusProperty is written when one of its linked
        /// properties is Pending; the linked properties are not written on their own.
        /// </summary>
        private void WritePending(Sensor sensor)
        {
            List<BaseProperty> properties = sensor.Capabilities.SelectMany(c => c.Properties).ToList();
            HashSet<BaseProperty> linked = new HashSet<BaseProperty>();
            foreach (StatusProperty sp in properties.OfType<StatusProperty>())
            {
                if (sp.Items != null)
                {
                    linked.UnionWith(sp.Items.Select(i => i.LinkedProp));
                }
            }
            foreach (BaseProperty p in properties)
            {
                if (linked.Contains(p))
                {
                    continue;
                }
                // Cleared first, so an edit made while the write is in flight stays Pending.
                if (IsPending(p))
                {
                    p.Pending = false;
                    if (!this.WriteProperty(sensor, p))
                    {
                        p.Pending = true;
                    }
                }
            }
        }

        private static bool IsPending(BaseProperty p)
        {
            StatusProperty status = p as StatusProperty;
            return p.Pending || (status != null && status.Items != null && status.Items.Any(i => i.LinkedProp.Pending));
        }

        /// <summary>
        /// With keepPending, a reply is not taken over an edit made while the read was in flight.
        /// </summary>
        private bool ReadProperty(Sensor sensor, BaseProperty property, bool keepPending)
        {
            Type storageType = StorageType(property);
            ushort count = RegisterCount(storageType);
            ushort[] registers = this.Transact(sensor, Request.Read((ushort)property.Id, count));
            if (registers == null)
            {
                return false;
            }
            ulong raw = 0;
            foreach (ushort r in registers)
            {
                raw = (raw << 16) | r;
            }
            if (keepPending && IsPending(property))
            {
                return true;
            }
            try
            {
                property.StorageValue = ToStorageValue(raw, storageType);
                property.Pending = false;
                return true;
            }
            catch (Exception)
            {
                this.Statistics.CountError();
                return false;
            }
        }

        private bool WriteProperty(Sensor sensor, BaseProperty property)
        {
            Type storageType = StorageType(property);
            ushort count = RegisterCount(storageType);
            ulong raw = unchecked((ulong)Convert.ToInt64(property.StorageValue));
            ushort[] values = new ushort[count];
            for (int i = count - 1; i >= 0; i--)
            {
                values[i] = (ushort)(raw & 0xFFFF);
                raw >>= 16;
            }
            return this.Transact(sensor, Request.Write((ushort)property.Id, values)) != null;
        }

        /// <summary>
        /// Sends one request and waits for its reply. Returns null on a timeout, a bad frame or an
        /// exception reply.
        /// </summary>
        private ushort[] Transact(Sensor sensor, Request request)
        {
            try
            {
                byte address = (byte)sensor.SlaveAddress;
                ushort sent = ++this.transactionId;
                this.Statistics.CountRequest();
                byte[] reply = Exchange(this.Port, this.Framing.Frame(address, request.ToPdu(), sent), this.Timeout);
                if (reply == null)
                {
                    this.Statistics.CountTimeout();
                    return null;
                }
                byte unit;
                ushort received;
                byte[] pdu = this.Framing.Unframe(reply, out unit, out received);
                ushort[] values = pdu == null || unit != address || (this.Framing is ModbusTcpFraming && received != sent) ? null : request.ParseReply(pdu);
                if (values == null)
                {
                    this.Statistics.CountError();
                    return null;
                }
                this.Statistics.CountReply();
                return values;
            }
            catch (Exception)
            {
                this.Statistics.CountError();
                return null;
            }
        }

        /// <summary>
        /// Sends a frame on a port and returns the frame that answers it, or null when none comes
        /// in time. Everyone who shares the port (interfaces, the Modbus TCP server) takes turns.
        /// The event is not disposed, because a late reply may still reach the handler.
        /// </summary>
        public static byte[] Exchange(IPort port, byte[] frame, int timeout)
        {
            byte[] reply = null;
            ManualResetEvent received = new ManualResetEvent(false);
            EventHandler<FrameReceivedArgs> handler = (sender, e) =>
            {
                reply = e.Frame;
                received.Set();
            };
            lock (port)
            {
                port.IsBusy = true;
                port.FrameReceived += handler;
                try
                {
                    port.TransmitBytes(frame, timeout);
                    return received.WaitOne(timeout) ? reply : null;
                }
                finally
                {
                    port.FrameReceived -= handler;
                    port.IsBusy = false;
                }
            }
        }

        /// <summary>
        /// The storage type is the generic argument of the property's class.
        /// </summary>
        public static Type StorageType(BaseProperty property)
        {
            Type t = property.GetType();
            while (!t.IsGenericType)
            {
                t = t.BaseType;
            }
            return t.GetGenericArguments()[0];
        }

        /// <summary>
        /// 16 bits or less take one register; 32 bits take two, high word first.
        /// </summary>
        public static ushort RegisterCount(Type storageType)
        {
            return (ushort)Math.Max(1, Marshal.SizeOf(storageType) / 2);
        }

        private static object ToStorageValue(ulong raw, Type storageType)
        {
            switch (Type.GetTypeCode(storageType))
            {
                case TypeCode.Byte: return (byte)raw;
                case TypeCode.SByte: return (sbyte)raw;
                case TypeCode.Int16: return (short)raw;
                case TypeCode.UInt16: return (ushort)raw;
                case TypeCode.Int32: return (int)raw;
                case TypeCode.UInt32: return (uint)raw;
                default: return Convert.ChangeType(raw, storageType);
            }
        }

        /// <summary>
        /// The DataContractSerializer runs no initializers, and a profile may leave these out.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            this.Timeout = 500;
            this.Filters = new Dictionary<string, string>();
            this.Sensors = new ObservableCollection<Sensor>();
        }

        public void RaisePropertyChanged(string propName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
