/*
 * Loads the shipped port-interface and sensor profiles with DataContractSerializer and checks how
 * the loaded object graph is wired. The alarms and status items refer to the same property objects
 * that the sensor's capabilities hold. A clone gets its own wiring, LIFilter pairs an interface
 * with a sensor, and CopyTo passes values to other sensors. Each test loads its own fresh objects,
 * so a change made in one test never reaches another.
 */
using Pelbemex.GarleDor.Hardware.Filtering;
using Pelbemex.GarleDor.Hardware.PortInterfaces;
using Pelbemex.GarleDor.Hardware.Sensors;
using Pelbemex.GarleDor.Hardware.Sensors.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using Xunit;

namespace GarleDor.Tests
{
    /// <summary>
    /// The shipped profiles, read from the output's Config folder as ConnectionManager2 reads them.
    /// </summary>
    public class SensorModelTests
    {
        private static T Load<T>(string file, DataContractSerializer dcs)
        {
            // Files are looked up beside the test assembly, so the profiles must be present in the
            // Config folder of the build output.
            using (FileStream stream = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", file)))
            using (XmlReader reader = XmlReader.Create(stream))
            {
                return (T)dcs.ReadObject(reader);
            }
        }

        private static PortInterface LoadInterface()
        {
            // The interface graph holds sensors of derived types, which DataContractSerializer
            // reads only when they are listed as known types.
            var knownTypes = new List<Type> { typeof(FixedAddressSensor), typeof(ChannelSensor), typeof(Sensor) };
            return Load<PortInterface>("RTU bus.clxi", new DataContractSerializer(typeof(PortInterface), knownTypes));
        }

        internal static Sensor LoadSensor()
        {
            return Load<Sensor>("PT100 sensor.clxs", new DataContractSerializer(typeof(Sensor)));
        }


        [Fact]
        public void ShippedProfilesLoadAndAnAlarmWatchesTheSensorsOwnProperty()
        {
            PortInterface pi = LoadInterface();
            Sensor s = LoadSensor();
            var properties = s.Capabilities[0].Properties;

            Assert.Equal("RTU bus", pi.Name);
            Assert.True(pi.SensorCap > 0);
            Assert.IsType<ScaledProperty<short>>(s.Temperature);
            // Assert.Same checks reference identity, so these lines prove that the alarms and the
            // status item point at the capability's own property objects and not at copies.
            Assert.Same(s.Temperature, s.Alarms[1].RefProperty);
            Assert.Same(properties[0], s.Alarms[0].RefProperty);
            Assert.Same(properties[0], ((StatusProperty)properties[2]).Items[0].LinkedProp);
            Assert.Same(s, s.Capabilities[0].Sensor);
            Assert.All(s.Alarms, a => Assert.Equal(-1, a.Priority));
        }

        [Fact]
        public void AClonedSensorsAlarmWatchesTheClonesProperty()
        {
            Sensor template = LoadSensor();
            Sensor s = PortInterfaceTests.Clone(template);

            // Writing 1 to the status word unpacks into properties[0], which Alarms[0] watches, so
            // the clone's priority rises to 2 while the template's alarm stays at −1.
            s.Capabilities[0].Properties[2].StorageValue = (ushort)1;
            Assert.Equal(2, s.Alarms[0].Priority);
            Assert.Equal(-1, template.Alarms[0].Priority);
        }

        [Fact]
        public void LIFilterMatchesTheShippedPairAndRefusesAnIncompatibleOne()
        {
            PortInterface pi = LoadInterface();
            Sensor s = LoadSensor();

            Assert.True(LIFilter.CheckFilter(pi, s));
            s.Filters["Protocol"] = "Modbus TCP";
            Assert.False(LIFilter.CheckFilter(pi, s));
        }

        [Fact]
        public void CapabilityCopyToMarksTheCopiedValuesPendingOnTheTarget()
        {
            Sensor source = LoadSensor();
            Sensor target = LoadSensor();
            var from = source.Capabilities[0].Properties;
            var to = target.Capabilities[0].Properties;
            // In the shipped profile the flag's key 1 is the option named Alarm, as the assertion
            // on the target shows.
            from[0].StorageValue = (byte)1;
            from[1].Value = (byte)5;

            source.Capabilities[0].CopyTo(new List<Sensor> { target });

            Assert.Equal("Alarm", ((FlagProperty)to[0]).SelectedFlag.Value);
            Assert.Equal((byte)5, to[1].Value);
            Assert.All(to, p => Assert.True(p.Pending));
        }
    }
}
