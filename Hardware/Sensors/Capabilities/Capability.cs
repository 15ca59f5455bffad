using Pelbemex.GarleDor.Hardware.Sensors.Properties;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Pelbemex.GarleDor.Hardware.Sensors.Capabilities
{
    /// <summary>
    /// A named group of a sensor's settings.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://www.pelbemex.example/Pelbemex.GarleDor.Hardware.Sensors.Capabilities", IsReference = true)]
    public class Capability
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public List<BaseProperty> Properties { get; set; } = new List<BaseProperty>();

        [DataMember]
        public Sensor Sensor { get; set; }

        /// <summary>
        /// Reads the properties from the device now; does nothing while the sensor has no
        /// connected interface.
        /// </summary>
        public void LoadValues()
        {
            if (this.Sensor != null && this.Sensor.PortInterface != null)
            {
                this.Sensor.PortInterface.LoadValues(this.Sensor, this.Properties);
            }
        }

        /// <summary>
        /// Copies each value to the capability of the same name on every target. The copies are
        /// Pending, so the next cycle writes them to the devices.
        /// </summary>
        public void CopyTo(List<Sensor> sensors)
        {
            foreach (Sensor s in sensors)
            {
                foreach (Capability c in s.Capabilities)
                {
                    if (c.Name != this.Name)
                    {
                        continue;
                    }
                    for (int i = 0; i < this.Properties.Count && i < c.Properties.Count; i++)
                    {
                        c.Properties[i].StorageValue = this.Properties[i].StorageValue;
                        c.Properties[i].Pending = true;
                    }
                }
            }
        }
    }
}
