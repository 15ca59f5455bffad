/*
 * Runs a PortInterface against the StandInDevice over Modbus RTU. It checks polling and scaling,
 * writing of pending settings, timeouts, CRC failures, silence after Disconnect, LoadAllValues
 * with linked status bits, and alarms on live readings. Each test gets a fresh device and a cloned
 * interface, with a sensor added from a cloned profile. Dispose disconnects so that no polling
 * outlives its test. Steps that depend on the poll loop wait through WaitFor instead of a fixed
 * delay.
 */
using Pelbemex.GarleDor.Grids.Elements;
using Pelbemex.GarleDor.Hardware.PortInterfaces;
using Pelbemex.GarleDor.Hardware.Sensors;
using Pelbemex.GarleDor.Hardware.Sensors.Capabilities;
using Pelbemex.GarleDor.Hardware.Sensors.Properties;
using Pelbemex.GarleDor.Stubs;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Xunit;

namespace GarleDor.Tests
{
    /// <summary>
    /// A port interface on the stand-in device, with templates cloned as ConnectionManager2 clones them.
    /// </summary>
    public class PortInterfaceTests : IDisposable
    {
        private readonly StandInDevice device = new StandInDevice();
        private readonly PortInterface pi;

        public PortInterfaceTests()
        {
            // The interface is cloned first and only then given the device, so the test holds the
            // very StandInDevice the interface sends to.
            this.pi = Clone(new PortInterface { Name = "RTU", SensorCap = 4 });
            this.pi.Id = "1.";
            this.pi.Timeout = 100;
            this.pi.Port = this.device;
        }

        public void Dispose()
        {
            this.pi.Disconnect();
        }

        [Fact]
        public void ConnectBringsTheScaledTemperatureAndTheLoggerRecordsIt()
        {
            Sensor s = this.pi.AddSensor(Clone(Template()), this.pi.Sensors);
            // The raw 250 at register 100 of slave 1 becomes 25.0 through the template's scale of
            // 10.
            this.device.SetRegister(1, 100, 250);
            var logger = new PropertyValueChangeLogger(s.Temperature);

            this.pi.Connect();
            Assert.True(WaitFor(() => logger.DataPoints.Count >= 2));
            this.pi.Disconnect();

            Assert.Equal(25.0, logger.DataPoints[0].Y);
            Assert.True(s.IsAttached);
            Assert.False(s.IsError);
            // Equal counts mean every request got a reply.
            Assert.Equal(this.pi.Statistics.Requests, this.pi.Statistics.Replies);
        }

        [Fact]
        public void PendingPropertiesAreWrittenAndClearAndA32BitOneTakesTwoRegistersHighWordFirst()
        {
            Sensor s = this.pi.AddSensor(Clone(Template()), this.pi.Sensors);
            this.device.SetRegister(1, 100, 250);
            BaseProperty limited = s.Capabilities[0].Properties[0];
            BaseProperty wide = s.Capabilities[0].Properties[1];
            // 500 lies within the setting's limits of 0 to 1000.
            limited.Value = (ushort)500;
            limited.Pending = true;
            wide.Value = 70000f;
            wide.Pending = true;

            this.pi.Connect();
            Assert.True(WaitFor(() => !limited.Pending && !wide.Pending));
            this.pi.Disconnect();

            Assert.Equal(500, this.device.GetRegister(1, 200));
            Assert.Equal(0x0001, this.device.GetRegister(1, 300));
            // 70000 is 0x00011170, so register 300 gets the high word 0x0001 and register 301 the
            // low word 0x1170.
            Assert.Equal(0x1170, this.device.GetRegister(1, 301));
        }

        [Fact]
        public void ASensorThatDoesNotAnswerBecomesErrorUntilItAnswers()
        {
            Sensor s = this.pi.AddSensor(Clone(Template()), this.pi.Sensors);
            // A short timeout makes the missed replies come quickly.
            this.pi.Timeout = 20;

            this.pi.Connect();
            Assert.True(WaitFor(() => s.IsError));
            Assert.False(s.IsAttached);
            Assert.True(this.pi.Statistics.Timeouts >= 1);
            Assert.Equal(0, this.pi.Statistics.Replies);

            // Creating slave 1 makes the device answer, and the sensor must recover without a
            // reconnect.
            this.device.SetRegister(1, 100, 250);
            Assert.True(WaitFor(() => s.IsAttached && !s.IsError));
        }

        [Fact]
        public void AReplyWithABadCrcIsNotTaken()
        {
            Sensor s = this.pi.AddSensor(Clone(Template()), this.pi.Sensors);
            // The value starts at 0, so a reading of 25 taken from a corrupted reply would show.
            s.Temperature.Value = 0f;
            this.device.SetRegister(1, 100, 250);
            this.device.CorruptReplies = true;

            this.pi.Connect();
            // At least two errors means more than one poll has been rejected.
            Assert.True(WaitFor(() => this.pi.Statistics.Errors >= 2));
            this.pi.Disconnect();

            Assert.Equal(0f, (float)s.Temperature.Value);
            Assert.Equal(0, this.pi.Statistics.Replies);
            Assert.True(s.IsError);
        }

        [Fact]
        public void AfterDisconnectNothingMoreIsSent()
        {
            this.pi.AddSensor(Clone(Template()), this.pi.Sensors);
            this.device.SetRegister(1, 100, 250);

            this.pi.Connect();
            Assert.True(WaitFor(() => this.pi.Statistics.Replies >= 2));
            this.pi.Disconnect();
            int sent = this.device.Received.Count;
            // Any frame still sent by a poll running after Disconnect would raise the count during
            // this sleep.
            Thread.Sleep(60);

            Assert.False(this.pi.IsConnected);
            Assert.Equal(sent, this.device.Received.Count);
        }

        [Fact]
        public void LoadAllValuesReadsOnRequestAndLinkedPropertiesThroughTheirStatus()
        {
            Sensor t = Template();
            var status = new StatusProperty<ushort>(400);
            var bits = new BasicLimitedProperty<byte>(400, 0, 7);
            status.AddItemProperty(bits, 3, 4);
            var flags = new Capability { Name = "Flags", Sensor = t };
            flags.Properties.Add(status);
            flags.Properties.Add(bits);
            t.Capabilities.Add(flags);
            Sensor s = this.pi.AddSensor(Clone(t), this.pi.Sensors);
            this.device.SetRegister(1, 100, 250);
            this.device.SetRegister(1, 200, 42);
            this.device.SetRegister(1, 300, 0x0001);
            this.device.SetRegister(1, 301, 0x1170);
            // 0x50 shifted right by four is 5, the value asserted for the bits property that is
            // linked through the status at the same register.
            this.device.SetRegister(1, 400, 0x50);

            this.pi.Connect();
            // LoadAllValues returns with the values in place, as the asserts follow without
            // WaitFor.
            s.LoadAllValues();
            this.pi.Disconnect();

            Assert.Equal((ushort)42, s.Capabilities[0].Properties[0].Value);
            // The two registers 0x0001 and 0x1170 rebuild 70000 with scale 1.
            Assert.Equal(70000f, s.Capabilities[0].Properties[1].Value);
            Assert.Equal((byte)5, s.Capabilities[1].Properties[1].Value);
            Assert.Equal(0, this.pi.Statistics.Errors);
        }

        [Fact]
        public void ASettingChangedWhileTheStatusReadIsInFlightIsWrittenOnTheNextCycle()
        {
            Sensor s = this.pi.AddSensor(Clone(SensorModelTests.LoadSensor()), this.pi.Sensors);
            BaseProperty delay = s.Capabilities[0].Properties[1];
            this.device.SetRegister(1, 0, 215);
            // The delay setting sits from bit 1 of register 1, so 4 << 1 reads as 4 and a written
            // 1 shows as 1 << 1.
            this.device.SetRegister(1, 1, 4 << 1);
            // The second request of the first cycle reads the status register.
            this.pi.Statistics.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "Requests" && this.pi.Statistics.Requests == 2)
                {
                    delay.Value = (byte)1;
                    delay.Pending = true;
                }
            };

            this.pi.Connect();
            // The read in flight returns the old 4. The new 1 must still be written on the next
            // cycle before Pending clears.
            Assert.True(WaitFor(() => this.device.GetRegister(1, 1) == 1 << 1 && !delay.Pending));
            // The late read must not have overwritten the new 1 with the device's old value.
            Assert.Equal((byte)1, delay.Value);
        }

        [Fact]
        public void ASlowRampLeavesTheRateOfChangeAlarmQuiet()
        {
            Sensor s = this.pi.AddSensor(Clone(SensorModelTests.LoadSensor()), this.pi.Sensors);
            this.device.SetRegister(1, 0, 200);
            this.device.SetRegister(1, 1, 0);

            this.pi.Connect();
            // 0.1 degrees every 500 ms is 0.2 degrees a second, under the profile's H of 0.5.
            for (ushort t = 201; t <= 206; t++)
            {
                Thread.Sleep(500);
                this.device.SetRegister(1, 0, t);
            }
            Thread.Sleep(1000);

            // The last raw value of 206, scaled by 10.
            Assert.Equal(20.6f, (float)s.Temperature.Value);
            // A priority of -1 means the alarm stayed quiet through the ramp.
            Assert.Equal(-1, s.Alarms[1].Priority);
        }

        /// <summary>
        /// A sensor profile: a scaled temperature at 100 and a capability with a 16-bit setting at
        /// 200 and a 32-bit one at 300.
        /// </summary>
        private static Sensor Template()
        {
            var s = new Sensor { Name = "T", Temperature = new ScaledProperty<ushort>(100, 10, 0) };
            var c = new Capability { Name = "Settings", Sensor = s };
            c.Properties.Add(new BasicLimitedProperty<ushort>(200, 0, 1000));
            // A 32-bit value, which takes the two registers 300 and 301.
            c.Properties.Add(new ScaledProperty<uint>(300, 1, 0));
            s.Capabilities.Add(c);
            return s;
        }

        /// <summary>
        /// Copies as ConnectionManager2.Clone does.
        /// </summary>
        internal static T Clone<T>(T source)
        {
            // The BinaryFormatter round trip gives a deep copy, so no test shares property objects
            // with the template.
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, source);
                stream.Seek(0, SeekOrigin.Begin);
                return (T)formatter.Deserialize(stream);
            }
        }

        internal static bool WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // WaitFor gives up after 10 s. The final check decides the result, so a condition met
            // during the last sleep still counts.
            while (!condition() && watch.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(5);
            }
            return condition();
        }
    }
}
