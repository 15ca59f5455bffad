using Pelbemex.GarleDor.Hardware.Ports;
using Pelbemex.GarleDor.Hardware.Sensors;
using System;
using System.Collections.ObjectModel;

namespace Pelbemex.GarleDor.TcpServer
{
    public class ClientPortBridgeManager
    {
        public ObservableCollection<ClientPortBridge> Bridges { get; } = new ObservableCollection<ClientPortBridge>();

        public ClientPortBridge AddBridge(IPort port, Sensor sensor)
        {
            throw new NotImplementedException();
        }

        public ClientPortBridge FindBridge(Sensor sensor)
        {
            throw new NotImplementedException();
        }
    }
}
