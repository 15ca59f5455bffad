/*
 * Describes one bus sensor: identity, address, filters, a temperature reading, capabilities and
 * alarms are data members, while attach and error state and the port interface live only at run
 * time. LoadAllValues asks each capability to read through the port interface, and IsReference
 * lets a sensor held in several places be written once and referred to elsewhere in a saved
 * session.
 */
using Pelbemex.GarleDor.Alarms;
using Pelbemex.GarleDor.Hardware.Filtering;
using Pelbemex.GarleDor.Hardware.PortInterfaces;
using Pelbemex.GarleDor.Hardware.Sensors.Capabilities;
using Pelbemex.GarleDor.Hardware.Sensors.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Pelbemex.GarleDor.Hardware.Sensors
{
    /// <summary>
    /// A temperature sensor on a bus, reached through the port interface that holds it.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://www.pelbemex.example/Pelbemex.GarleDor.Hardware.Sensors", IsReference = true)]
    [KnownType(typeof(FixedAddressSensor)), KnownType(typeof(ChannelSensor))]
    public class Sensor : ISensor
    {
        /// <summary>
        /// Neither flag is a data member, so both start false after a session loads.
        /// </summary>
        private bool isAttached;
        private bool isError;

        /// <summary>
        /// Not saved; after a load it stays null until the interface registers the sensor, and
        /// until then capability reads do nothing.
        /// </summary>
        [NonSerialized]
        private PortInterface portInterface;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string FriendlyName { get; set; }

        [DataMember]
        public string Details { get; set; }

        [DataMember]
        public string Id { get; set; }

        /// <summary>
        /// The data contract serializer does not run initializers, so after a load this and the
        /// other lists hold only what the file stored.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> Filters { get; set; } = new Dictionary<string, string>();

        [DataMember]
        public CompatibliltyFilter CFilter { get; set; }

        [DataMember]
        public long SlaveAddress { get; set; }

        /// <summary>
        /// The reading that the port interface fetches on every cycle.
        /// </summary>
        [DataMember]
        public LimitedProperty<float> Temperature { get; set; }

        [DataMember]
        public List<Capability> Capabilities { get; set; } = new List<Capability>();

        [DataMember]
        public List<StandardAlarm> Alarms { get; set; } = new List<StandardAlarm>();

        public bool IsAttached
        {
            get { return this.isAttached; }
            set
            {
                // Notifies on every set, even with the same value.
                this.isAttached = value;
                this.RaisePropertyChanged("IsAttached");
            }
        }

        public bool IsError
        {
            get { return this.isError; }
            set
            {
                this.isError = value;
                this.RaisePropertyChanged("IsError");
            }
        }

        /// <summary>
        /// Set when the interface registers this sensor for its cycle.
        /// </summary>
        public PortInterface PortInterface
        {
            get { return this.portInterface; }
            set { this.portInterface = value; }
        }

        /// <summary>
        /// Reads every capability from the device now.
        /// </summary>
        public void LoadAllValues()
        {
            foreach (Capability c in this.Capabilities)
            {
                c.LoadValues();
            }
        }

        /// <summary>
        /// Matches the exact runtime type, so a subclass of type does not match; returns the first
        /// match, or null when none.
        /// </summary>
        public Capability GetCapability(Type type)
        {
            foreach (Capability c in this.Capabilities)
            {
                if (c.GetType() == type)
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// Called by the setters above with their own property names.
        /// </summary>
        public void RaisePropertyChanged(string propName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
