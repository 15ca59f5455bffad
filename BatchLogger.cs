using Pelbemex.GarleDor.Hardware.PortInterfaces;
using Pelbemex.GarleDor.Hardware.Sensors;
using Pelbemex.GarleDor.Hardware.Sensors.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Pelbemex.GarleDor
{
    /// <summary>
    /// Appends every temperature reading of the sensors of the given port interfaces to a CSV file
    /// until it is stopped. Readings arrive on the interfaces' worker threads, so each line is
    /// written under a lock.
    /// </summary>
    public class BatchLogger
    {
        private readonly object sync = new object();
        private readonly Dictionary<BaseProperty, Sensor> sensors = new Dictionary<BaseProperty, Sensor>();
        private StreamWriter writer;

        public BatchLogger(string path)
        {
            this.Path = path;
        }

        public string Path { get; private set; }

        /// <summary>
        /// Opens the file for appending; a new file starts with a header line.
        /// </summary>
        public void Start(IEnumerable<PortInterface> portInterfaces)
        {
            lock (this.sync)
            {
                bool isNew = !File.Exists(this.Path);
                this.writer = new StreamWriter(this.Path, true) { AutoFlush = true };
                if (isNew)
                {
                    this.writer.WriteLine("Time,Id,Name,Temperature");
                }
                foreach (PortInterface pi in portInterfaces)
                {
                    foreach (Sensor s in pi.Sensors)
                    {
                        if (s.Temperature != null)
                        {
                            this.sensors[s.Temperature] = s;
                            s.Temperature.ValueChanged += this.Temperature_ValueChanged;
                        }
                    }
                }
            }
        }

        public void Stop()
        {
            lock (this.sync)
            {
                foreach (BaseProperty p in this.sensors.Keys)
                {
                    p.ValueChanged -= this.Temperature_ValueChanged;
                }
                this.sensors.Clear();
                this.writer.Dispose();
                this.writer = null;
            }
        }

        /// <summary>
        /// A reading that comes in while Stop runs finds no writer and is dropped.
        /// </summary>
        private void Temperature_ValueChanged(object sender, EventArgs e)
        {
            BaseProperty temperature = (BaseProperty)sender;
            lock (this.sync)
            {
                Sensor s;
                if (this.writer == null || !this.sensors.TryGetValue(temperature, out s))
                {
                    return;
                }
                this.writer.WriteLine(string.Join(",",
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
                    Quote(s.Id),
                    Quote(s.Name),
                    Convert.ToString(temperature.Value, CultureInfo.InvariantCulture)));
            }
        }

        private static string Quote(string field)
        {
            return "\"" + (field ?? "").Replace("\"", "\"\"") + "\"";
        }
    }
}
