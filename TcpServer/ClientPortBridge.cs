using Pelbemex.GarleDor.Hardware.Ports;
using Pelbemex.GarleDor.Hardware.Sensors;

namespace Pelbemex.GarleDor.TcpServer
{
    /// <summary>
    /// Exposes one sensor on a local port under the unit id MappedAddr.
    /// </summary>
    public class ClientPortBridge
    {
        public ClientPortBridge(IPort port, Sensor sensor, int mappedAddr)
        {
            this.Port = port;
            this.Sensor = sensor;
            this.MappedAddr = mappedAddr;
        }

        public IPort Port { get; private set; }
        public Sensor Sensor { get; private set; }
        public int MappedAddr { get; private set; }
    }
}
