using Pelbemex.GarleDor.Hardware.Sensors.Properties;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Pelbemex.GarleDor.Alarms
{
    /// <summary>
    /// Watches one property of a sensor. Priority is -1 while nothing has triggered, and keeps the
    /// highest level reached until Reset.
    /// </summary>
    [Serializable]
    [DataContractAttribute(Namespace = "http://www.vendor.example/Pelbemex.GarleDor.Alarms", IsReference = true)]
    [KnownType(typeof(HardAlarm)), KnownType(typeof(SoftAlarm)), KnownType(typeof(RateOfChangeAlarm))]
    public class StandardAlarm : INotifyPropertyChanged
    {
        private BaseProperty refProperty;
        private int priority = -1;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The watched property; every change of its value is checked.
        /// </summary>
        [DataMember]
        public BaseProperty RefProperty
        {
            get { return this.refProperty; }
            set
            {
                if (this.refProperty != null)
                {
                    this.refProperty.ValueChanged -= this.RefProperty_ValueChanged;
                }
                this.refProperty = value;
                this.Subscribe();
            }
        }

        public float Reference { get; set; }

        public int Priority
        {
            get { return this.priority; }
            private set
            {
                if (this.priority != value)
                {
                    this.priority = value;
                    this.RaisePropertyChanged("Priority");
                }
            }
        }

        /// <summary>
        /// The device's own alarm flag: any value but 0 triggers.
        /// </summary>
        public virtual void RefProperty_ValueChanged(object sender, EventArgs e)
        {
            this.Reference = Convert.ToSingle(this.RefProperty.StorageValue);
            this.CheckTriggers();
        }

        public virtual void CheckTriggers()
        {
            this.Trigger(this.Reference != 0 ? 2 : -1);
        }

        /// <summary>
        /// Raises the priority to the given level; a lower level leaves it as it is.
        /// </summary>
        protected void Trigger(int level)
        {
            if (level > this.Priority)
            {
                this.Priority = level;
            }
        }

        public void Reset()
        {
            this.Priority = -1;
        }

        /// <summary>
        /// The data contract serializer runs no field initializer, so a loaded alarm starts with
        /// none triggered.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            this.priority = -1;
        }

        /// <summary>
        /// Events are not serialized, so a loaded or cloned alarm subscribes again.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            this.Subscribe();
        }

        private void Subscribe()
        {
            if (this.refProperty != null)
            {
                this.refProperty.ValueChanged -= this.RefProperty_ValueChanged;
                this.refProperty.ValueChanged += this.RefProperty_ValueChanged;
            }
        }

        public void RaisePropertyChanged(string propName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
