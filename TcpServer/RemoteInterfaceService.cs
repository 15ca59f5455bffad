/*
 * Builds what a remote copy of the program needs to use one ModbusTcpServer: a
 * TcpClientPortInterface with the server's IP bytes, Modbus port and name, and a deep copy of each
 * bridged sensor. Each copy's slave address is replaced by its bridge's MappedAddr, the unit id
 * that the server's Relay looks up. This means a client addresses sensors by unit id, while the
 * server's own sensors keep the real addresses used on their ports. The service object is created
 * once per server and handed to the ServiceHost, which WCF accepts only with single-instance mode.
 */
using Pelbemex.GarleDor.Hardware.PortInterfaces;
using Pelbemex.GarleDor.Hardware.Sensors;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;

namespace Pelbemex.GarleDor.TcpServer
{
    /// <summary>
    /// Tells other copies of the program how to reach a ModbusTcpServer and which sensors it
    /// exposes.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class RemoteInterfaceService : IRemoteInterfaceService
    {
        private readonly ModbusTcpServer server;

        public RemoteInterfaceService(ModbusTcpServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// The server's address and port, with a copy of each bridged sensor at its MappedAddr.
        /// </summary>
        public TcpClientPortInterface GetRemoteInterface()
        {
            byte[] address = this.server.Ip.GetAddressBytes();
            TcpClientPortInterface pi = new TcpClientPortInterface
            {
                Name = this.server.ServerName,
                Byte0 = address[0],
                Byte1 = address[1],
                Byte2 = address[2],
                Byte3 = address[3],
                ModbusPort = this.server.Port
            };
            // The loop runs over a snapshot taken by ToList, so a bridge added while the loop runs
            // doesn't break it.
            foreach (ClientPortBridge bridge in this.server.BridgeManager.Bridges.ToList())
            {
                // The sensor is copied so that its slave address can be changed without touching
                // the sensor the server still relays to.
                Sensor copy = Copy(bridge.Sensor);
                copy.SlaveAddress = bridge.MappedAddr;
                pi.Sensors.Add(copy);
            }
            return pi;
        }

        private static Sensor Copy(Sensor sensor)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, sensor);
                stream.Seek(0, SeekOrigin.Begin);
                return (Sensor)formatter.Deserialize(stream);
            }
        }
    }
}
