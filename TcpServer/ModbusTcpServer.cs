using Pelbemex.GarleDor.Hardware.DataFraming;
using Pelbemex.GarleDor.Hardware.PortInterfaces;
using Pelbemex.GarleDor.Hardware.Ports;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Threading;

namespace Pelbemex.GarleDor.TcpServer
{
    /// <summary>
    /// Exposes the bridged sensors to Modbus TCP clients: the unit id of a request names a bridge,
    /// and the request goes to that bridge's sensor on its port. The remote interface service
    /// tells other copies of the program how to reach this server.
    /// </summary>
    public class ModbusTcpServer
    {
        /// <summary>
        /// The port of the remote interface service, as ConnectionManager2.AddRemotePortInterface
        /// names it.
        /// </summary>
        public const int ServicePort = 8733;

        /// <summary>
        /// Milliseconds to wait for a device's reply.
        /// </summary>
        private const int DeviceTimeout = 500;

        private static readonly ModbusFraming tcpFraming = new ModbusTcpFraming();
        private static readonly ModbusFraming rtuFraming = new ModbusRtuFraming();

        private readonly List<TcpClient> clients = new List<TcpClient>();
        private TcpListener listener;
        private ServiceHost host;

        public IPAddress Ip { get; set; } = IPAddress.Loopback;
        public int Port { get; set; } = 502;
        public string ServerName { get; set; } = "GarleDor";
        public bool IsConnected { get; private set; }
        public ClientPortBridgeManager BridgeManager { get; } = new ClientPortBridgeManager();

        /// <summary>
        /// Listens on Ip:Port and hosts the remote interface service. On failure the server stays
        /// disconnected.
        /// </summary>
        public void Connect()
        {
            if (this.IsConnected)
            {
                return;
            }
            try
            {
                this.listener = new TcpListener(this.Ip, this.Port);
                this.listener.Start();
                this.host = this.OpenServiceHost();
            }
            catch (Exception e)
            {
                Console.WriteLine("Couldn't start the Modbus TCP server: " + e.Message);
                this.Disconnect();
                return;
            }
            this.IsConnected = true;
            Thread accepter = new Thread(this.Accept) { IsBackground = true };
            accepter.Start(this.listener);
        }

        /// <summary>
        /// Stops listening, closes the clients' connections and the service.
        /// </summary>
        public void Disconnect()
        {
            if (this.listener != null)
            {
                this.listener.Stop();
                this.listener = null;
            }
            lock (this.clients)
            {
                foreach (TcpClient c in this.clients)
                {
                    c.Close();
                }
                this.clients.Clear();
            }
            if (this.host != null)
            {
                this.host.Abort();
                this.host = null;
            }
            this.IsConnected = false;
        }

        /// <summary>
        /// Hosts the service at net.tcp://Ip:8733/basic and announces it for discovery. Where the
        /// runtime cannot host discovery (Mono), the service runs without it.
        /// </summary>
        private ServiceHost OpenServiceHost()
        {
            Uri uri = new Uri("net.tcp://" + this.Ip + ":" + ServicePort + "/basic");
            ServiceHost h = this.CreateServiceHost(uri);
            try
            {
                h.Description.Behaviors.Add(new ServiceDiscoveryBehavior());
                h.AddServiceEndpoint(new UdpDiscoveryEndpoint());
                h.Open();
                return h;
            }
            catch (Exception e)
            {
                Console.WriteLine("Couldn't announce the remote interface service for discovery: " + e.Message);
                h.Abort();
            }
            h = this.CreateServiceHost(uri);
            h.Open();
            return h;
        }

        private ServiceHost CreateServiceHost(Uri uri)
        {
            ServiceHost h = new ServiceHost(new RemoteInterfaceService(this));
            h.AddServiceEndpoint(typeof(IRemoteInterfaceService), new NetTcpBinding(SecurityMode.None), uri);
            return h;
        }

        private void Accept(object state)
        {
            TcpListener l = (TcpListener)state;
            try
            {
                while (true)
                {
                    TcpClient client = l.AcceptTcpClient();
                    lock (this.clients)
                    {
                        this.clients.Add(client);
                    }
                    Thread server = new Thread(this.Serve) { IsBackground = true };
                    server.Start(client);
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        /// <summary>
        /// Answers one client's requests in turn, each with the client's transaction id.
        /// </summary>
        private void Serve(object state)
        {
            TcpClient client = (TcpClient)state;
            try
            {
                NetworkStream s = client.GetStream();
                while (true)
                {
                    byte unit;
                    ushort transactionId;
                    byte[] pdu = tcpFraming.Unframe(TcpPort.ReadFrame(s), out unit, out transactionId);
                    if (pdu == null)
                    {
                        continue;
                    }
                    byte[] reply = tcpFraming.Frame(unit, this.Relay(unit, pdu), transactionId);
                    s.Write(reply, 0, reply.Length);
                }
            }
            catch (Exception)
            {
                // The client left or the server was stopped.
            }
            finally
            {
                lock (this.clients)
                {
                    this.clients.Remove(client);
                }
                client.Close();
            }
        }

        /// <summary>
        /// Sends a request as an RTU frame to the sensor that the unit id names, at its real
        /// address, and returns the device's reply. Interfaces that share the port take turns.
        /// With no bridge for the unit id, the reply is Modbus exception 0x0A (gateway path
        /// unavailable); with no valid reply from the device, 0x0B (target failed to respond).
        /// </summary>
        private byte[] Relay(byte unit, byte[] pdu)
        {
            ClientPortBridge bridge = this.BridgeManager.FindBridge(unit);
            if (bridge == null)
            {
                return new byte[] { (byte)(pdu[0] | 0x80), 0x0A };
            }
            IPort p = bridge.Port;
            byte address = (byte)bridge.Sensor.SlaveAddress;
            byte[] frame = null;
            try
            {
                frame = PortInterface.Exchange(p, rtuFraming.Frame(address, pdu, 0), DeviceTimeout);
            }
            catch (Exception e)
            {
                Console.WriteLine("Couldn't send to " + p.Name + ": " + e.Message);
            }
            byte replyAddress;
            ushort ignored;
            byte[] answer = rtuFraming.Unframe(frame, out replyAddress, out ignored);
            if (answer == null || replyAddress != address)
            {
                return new byte[] { (byte)(pdu[0] | 0x80), 0x0B };
            }
            return answer;
        }
    }
}
