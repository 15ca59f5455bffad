using Pelbemex.GarleDor;
using Pelbemex.GarleDor.Alarms;
using Pelbemex.GarleDor.Hardware.PortInterfaces;
using Pelbemex.GarleDor.Hardware.Ports;
using Pelbemex.GarleDor.Hardware.Sensors;
using Pelbemex.GarleDor.Hardware.Sensors.Capabilities;
using Pelbemex.GarleDor.Hardware.Sensors.Properties;
using Pelbemex.GarleDor.Stubs;
using Pelbemex.GarleDor.TcpServer;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace GarleDor.Tests
{
    public class ServerTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own device, sensor and
        /// server.
        /// </summary>
        private readonly StandInDevice device = new StandInDevice();
        private readonly Sensor sensor = new Sensor { Name = "Exposed", SlaveAddress = 5, Temperature = new ScaledProperty<short>(0x10, 10, 0) };
        private readonly ModbusTcpServer server = new ModbusTcpServer { Ip = IPAddress.Loopback, ServerName = "Test server" };

        public ServerTests()
        {
            // Register 0x10 of slave 5 holds 215, and with the scale of 10 given to Temperature it
            // reads as 21.5 through the service.
            this.device.SetRegister(5, 0x10, 215);
            Capability settings = new Capability { Name = "Settings", Sensor = this.sensor };
            settings.Properties.Add(this.sensor.Temperature);
            this.sensor.Capabilities.Add(settings);
            this.sensor.Alarms.Add(new SoftAlarm(90, 80, 10, 0) { RefProperty = this.sensor.Temperature });
            // The first bridge in an empty manager takes mapped address 1, which is why the
            // requests use unit id 1 and the remote sensor reports slave address 1.
            this.server.BridgeManager.AddBridge(this.device, this.sensor);
        }

        [Fact]
        public void AModbusTcpReadOfTheMappedAddrGetsTheDevicesRegisterWithTheSameTransactionId()
        {
            try
            {
                this.Start();
                // Transaction 0x1234, protocol 0, length 6, unit 1, function 3 (read holding
                // registers), start 0x0010, count 1; the reply length 5 covers the unit, the
                // function, the byte count 2 and the value 0x00D7 = 215.
                byte[] reply = this.Ask(new byte[] { 0x12, 0x34, 0, 0, 0, 6, 1, 0x03, 0, 0x10, 0, 1 });

                Assert.Equal(new byte[] { 0x12, 0x34, 0, 0, 0, 5, 1, 0x03, 2, 0, 215 }, reply);
                Assert.Equal(5, this.device.Received[0][0]);
            }
            finally
            {
                this.server.Disconnect();
            }
        }

        [Fact]
        public void ARequestForAUnitIdWithNoBridgeDoesNotReachTheDevice()
        {
            try
            {
                this.Start();
                byte[] reply = this.Ask(new byte[] { 0, 7, 0, 0, 0, 6, 5, 0x03, 0, 0x10, 0, 1 });

                // Unit 5 is not a mapped address, so the server answers on its own with 0x83, the
                // Modbus exception reply for function 3 (0x03 | 0x80).
                Assert.Equal(0x83, reply[7]);
                Assert.Empty(this.device.Received);
            }
            finally
            {
                this.server.Disconnect();
            }
        }

        [Fact]
        public void TheServiceGivesTheServersInterfaceAndItsSensorFollowsTheDevice()
        {
            TcpClientPortInterface pi = null;
            try
            {
                this.Start();
                pi = new RemoteInterfaceServiceClient(new Uri("net.tcp://127.0.0.1:" + ModbusTcpServer.ServicePort + "/basic")).GetRemoteInterface();

                Assert.Equal("Test server", pi.Name);
                Assert.Equal(new[] { 127, 0, 0, 1 }, new[] { pi.Byte0, pi.Byte1, pi.Byte2, pi.Byte3 });
                Assert.Equal(this.server.Port, pi.ModbusPort);
                Sensor remote = Assert.Single(pi.Sensors);
                Assert.Equal("Exposed", remote.Name);
                Assert.Equal(1, remote.SlaveAddress);

                pi.RegisterConnectRequest(remote);
                pi.Connect();
                Assert.True(PortInterfaceTests.WaitFor(() => remote.IsAttached), "no reading came through the server");
                Assert.Equal(21.5f, (float)remote.Temperature.Value);
                Assert.Same(remote.Temperature, remote.Alarms[0].RefProperty);
                this.device.SetRegister(5, 0x10, 317);
                Assert.True(PortInterfaceTests.WaitFor(() => (float)remote.Temperature.Value == 31.7f), "the second reading did not come");
                Assert.Equal(0, pi.Statistics.Timeouts);
            }
            finally
            {
                // pi stays null if the service call threw; the interface, its port and then the
                // server are closed in that order.
                pi?.Disconnect();
                pi?.Port.Disconnect();
                this.server.Disconnect();
            }
        }

        [Fact]
        public void AfterDisconnectTheServerAcceptsNoConnection()
        {
            try
            {
                this.Start();
            }
            finally
            {
                this.server.Disconnect();
            }

            Assert.False(this.server.IsConnected);
            using (TcpClient client = new TcpClient())
            {
                // The refused connect shows that the listener is really closed and not only
                // flagged as disconnected.
                Assert.ThrowsAny<SocketException>(() => client.Connect(IPAddress.Loopback, this.server.Port));
            }
        }

        [Fact]
        public void AddBridgeGivesTheLowestFreeMappedAddr()
        {
            ClientPortBridgeManager manager = new ClientPortBridgeManager();
            manager.AddBridge(this.device, new Sensor());
            ClientPortBridge second = manager.AddBridge(this.device, new Sensor());
            manager.AddBridge(this.device, new Sensor());
            // The bridges get 1, 2 and 3; removing the second frees 2, and the next AddBridge
            // fills that gap instead of taking 4.
            manager.Bridges.Remove(second);

            Assert.Equal(2, manager.AddBridge(this.device, this.sensor).MappedAddr);
            Assert.Same(this.sensor, manager.FindBridge(this.sensor).Sensor);
        }

        /// <summary>
        /// Connects on a free Modbus port. The service port 8733 is fixed, so another run that
        /// holds it is waited for.
        /// </summary>
        private void Start()
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!this.server.IsConnected && watch.ElapsedMilliseconds < 30000)
            {
                // Binding to port 0 makes the OS pick a free port, which is read and released
                // before the server binds it; if the start fails, the loop retries every 200 ms
                // for up to 30 seconds.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                this.server.Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                this.server.Connect();
                if (!this.server.IsConnected)
                {
                    Thread.Sleep(200);
                }
            }
            Assert.True(this.server.IsConnected, "the server did not start");
        }

        private byte[] Ask(byte[] request)
        {
            using (TcpClient client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, this.server.Port);
                NetworkStream s = client.GetStream();
                // Without this timeout, a server that never answers would hang the test instead of
                // failing it.
                s.ReadTimeout = 5000;
                s.Write(request, 0, request.Length);
                return TcpPort.ReadFrame(s);
            }
        }
    }
}
