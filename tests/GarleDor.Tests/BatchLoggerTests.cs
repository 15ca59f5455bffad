/*
 * Tests BatchLogger, which writes one CSV line per temperature change of the sensors on the given
 * port interfaces between Start and Stop. The first test covers the header, CSV quoting, changes
 * after Stop being left out, and a second logger on the same path appending to the file. The
 * second test covers whole, unmixed lines when two threads change values at once. Each test writes
 * to a new temporary file and deletes it.
 */
using Pelbemex.GarleDor;
using Pelbemex.GarleDor.Hardware.PortInterfaces;
using Pelbemex.GarleDor.Hardware.Sensors;
using Pelbemex.GarleDor.Hardware.Sensors.Properties;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace GarleDor.Tests
{
    public class BatchLoggerTests
    {
        private static PortInterface Bus(string id, string sensorName)
        {
            // SensorCap 1 allows the single sensor; its id becomes the interface id plus its
            // index, "1.1".
            var pi = new PortInterface { Id = id, SensorCap = 1 };
            pi.AddSensor(new Sensor { Name = sensorName, Temperature = new ScaledProperty<short>(0, 10f, 0f) }, null);
            return pi;
        }

        private static string NewPath()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
        }

        [Fact]
        public void ReadingsAreAppendedUntilStopAndASecondBatchOfTheSameNameAppends()
        {
            PortInterface pi = Bus("1.", "PT100, \"lab\"");
            LimitedProperty<float> t = pi.Sensors[0].Temperature;
            string path = NewPath();

            var batch = new BatchLogger(path);
            batch.Start(new[] { pi });
            // Storing the raw 215 is logged as 21.5, the first data line, because the property's
            // scale of 10 is applied.
            t.StorageValue = (short)215;
            t.Value = 22f;
            batch.Stop();
            // This change comes after Stop, so it is not logged: the file goes from 22 straight to
            // 24.
            t.Value = 23f;

            // A new logger on the same path adds lines without writing a second header, as the
            // count of four lines (header plus three readings) shows.
            var again = new BatchLogger(path);
            again.Start(new[] { pi });
            t.Value = 24f;
            again.Stop();

            string[] lines = File.ReadAllLines(path);
            Assert.Equal(4, lines.Length);
            Assert.Equal("Time,Id,Name,Temperature", lines[0]);
            // The name contains a comma and quotes, so it is wrapped in quotes and its inner
            // quotes are doubled, as CSV requires.
            Assert.EndsWith(",\"1.1\",\"PT100, \"\"lab\"\"\",21.5", lines[1]);
            Assert.EndsWith(",22", lines[2]);
            Assert.EndsWith(",24", lines[3]);
            File.Delete(path);
        }

        [Fact]
        public void ReadingsFromTwoWorkerThreadsAreWrittenAsWholeLines()
        {
            PortInterface a = Bus("1.", "A");
            PortInterface b = Bus("2.", "B");
            string path = NewPath();

            var batch = new BatchLogger(path);
            batch.Start(new[] { a, b });
            // The barrier releases both threads together, so their writes overlap as much as
            // possible.
            var start = new Barrier(2);
            Task.WaitAll(new[] { a, b }.Select(pi => Task.Factory.StartNew(() =>
            {
                start.SignalAndWait();
                for (int i = 0; i < 5000; i++)
                {
                    pi.Sensors[0].Temperature.Value = (float)i;
                }
            }, TaskCreationOptions.LongRunning)).ToArray());
            batch.Stop();

            string[] lines = File.ReadAllLines(path).Skip(1).ToArray();
            // There are 2 × 5000 changes, one line each. A torn or interleaved line would change
            // the field count of exactly four.
            Assert.Equal(10000, lines.Length);
            Assert.All(lines, l => Assert.Equal(4, l.Split(',').Length));
            Assert.Equal(5000, lines.Count(l => l.Contains(",\"2.1\",\"B\",")));
            File.Delete(path);
        }
    }
}
