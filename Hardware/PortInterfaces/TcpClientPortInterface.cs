using Pelbemex.GarleDor.Hardware.DataFraming;
using Pelbemex.GarleDor.Hardware.Ports;
using System;
using System.Net;
using System.Runtime.Serialization;

namespace Pelbemex.GarleDor.Hardware.PortInterfaces
{
    /// <summary>
    /// A remote interface: the sensors that a Modbus TCP server of another copy of the program
    /// exposes, each at its mapped address.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://www.pelbemex.example/Pelbemex.GarleDor.Hardware.PortInterfaces")]
    public class TcpClientPortInterface : PortInterface
    {
        private static readonly ModbusFraming tcpFraming = new ModbusTcpFraming();

        [DataMember]
        public int Byte0 { get; set; }
        [DataMember]
        public int Byte1 { get; set; }
        [DataMember]
        public int Byte2 { get; set; }
        [DataMember]
        public int Byte3 { get; set; }

        /// <summary>
        /// The server's Modbus TCP port.
        /// </summary>
        [DataMember]
        public int ModbusPort { get; set; }

        protected override ModbusFraming Framing
        {
            get { return tcpFraming; }
        }

        /// <summary>
        /// Makes its own port to the server, then connects as any interface does.
        /// </summary>
        public override void Connect()
        {
            if (this.IsConnected)
            {
                return;
            }
            this.Port = new TcpPort(new IPAddress(new byte[] { (byte)this.Byte0, (byte)this.Byte1, (byte)this.Byte2, (byte)this.Byte3 }), this.ModbusPort);
            base.Connect();
        }
    }
}
