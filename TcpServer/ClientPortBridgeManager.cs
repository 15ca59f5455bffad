using Pelbemex.GarleDor.Hardware.Ports;
using Pelbemex.GarleDor.Hardware.Sensors;
using System.Collections.ObjectModel;
using System.Linq;

namespace Pelbemex.GarleDor.TcpServer
{
    /// <summary>
    /// The bridges of a ModbusTcpServer: which sensors it exposes, and under which unit ids.
    /// </summary>
    public class ClientPortBridgeManager
    {
        public ObservableCollection<ClientPortBridge> Bridges { get; } = new ObservableCollection<ClientPortBridge>();

        /// <summary>
        /// Exposes a sensor under the lowest MappedAddr from 1 that no bridge uses.
        /// </summary>
        public ClientPortBridge AddBridge(IPort port, Sensor sensor)
        {
            int mappedAddr = 1;
            while (this.Bridges.Any(b => b.MappedAddr == mappedAddr))
            {
                mappedAddr++;
            }
            ClientPortBridge bridge = new ClientPortBridge(port, sensor, mappedAddr);
            this.Bridges.Add(bridge);
            return bridge;
        }

        /// <summary>
        /// The bridge of a sensor, or null.
        /// </summary>
        public ClientPortBridge FindBridge(Sensor sensor)
        {
            return this.Bridges.FirstOrDefault(b => b.Sensor == sensor);
        }

        /// <summary>
        /// The bridge that a unit id names, or null.
        /// </summary>
        public ClientPortBridge FindBridge(int mappedAddr)
        {
            return this.Bridges.FirstOrDefault(b => b.MappedAddr == mappedAddr);
        }
    }
}
