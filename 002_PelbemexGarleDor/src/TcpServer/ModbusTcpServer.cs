using System;
using System.Net;

namespace Pelbemex.GarleDor.TcpServer
{
    public class ModbusTcpServer
    {
        public IPAddress Ip { get; set; } = IPAddress.Loopback;
        public int Port { get; set; } = 502;
        public string ServerName { get; set; } = "GarleDor";
        public bool IsConnected { get; private set; }
        public ClientPortBridgeManager BridgeManager { get; } = new ClientPortBridgeManager();

        public void Connect()
        {
            throw new NotImplementedException();
        }

        public void Disconnect()
        {
            throw new NotImplementedException();
        }
    }
}
