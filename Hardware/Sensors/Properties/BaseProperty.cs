/*
 * Holds one sensor setting or reading as an untyped value and raw storage value, plus a pending
 * flag, and raises PropertyChanged on every set, with ValueChanged also raised for Value. Derived
 * generic types add typing, and GetKnownTypes names the closed types the data contract serializer
 * may meet in its place.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Pelbemex.GarleDor.Hardware.Sensors.Properties
{
    /// <summary>
    /// A setting or reading of a sensor. Its Id is the register address on the device.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://www.pelbemex.example/Pelbemex.GarleDor.Hardware.Sensors.Properties", IsReference = true)]
    [KnownType("GetKnownTypes")]
    public abstract class BaseProperty : INotifyPropertyChanged
    {
        /// <summary>
        /// Called by the serializer through the KnownType attribute; a derived type missing from
        /// this list cannot be read or written where a BaseProperty is declared unless the
        /// serializer learns of it another way.
        /// </summary>
        private static Type[] GetKnownTypes()
        {
            return new[]
                       {
                           typeof(FlagProperty<byte>), typeof(FlagProperty<ushort>), typeof(FlagProperty<uint>),
                           typeof(StatusProperty<byte>), typeof(StatusProperty<ushort>), typeof(StatusProperty<uint>),
                           typeof(ScaledProperty<byte>), typeof(ScaledProperty<ushort>), typeof(ScaledProperty<uint>), typeof(ScaledProperty<short>), typeof(ScaledProperty<int>),
                           typeof(BasicLimitedProperty<byte>), typeof(BasicLimitedProperty<ushort>), typeof(BasicLimitedProperty<uint>), typeof(BasicLimitedProperty<short>), typeof(BasicLimitedProperty<int>)
                       };
        }

        [DataMember]
        private object value;

        [DataMember]
        private object storageValue;

        /// <summary>
        /// Not a data member, so a loaded property starts with Pending false.
        /// </summary>
        private bool pending;

        [field: NonSerialized]
        public event EventHandler ValueChanged;

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        public virtual object Value
        {
            get { return this.value; }
            // Raises both events on every set, even when the value is unchanged: PropertyChanged
            // first, then ValueChanged.
            set
            {
                this.value = value;
                this.RaisePropertyChanged("Value");
                this.ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The raw value as the device stores it.
        /// </summary>
        public virtual dynamic StorageValue
        {
            get { return this.storageValue; }
            // Unlike Value, a set here raises no ValueChanged.
            set
            {
                this.storageValue = value;
                this.RaisePropertyChanged("StorageValue");
            }
        }

        /// <summary>
        /// True while a value set here has not yet been confirmed by the device.
        /// </summary>
        public virtual bool Pending
        {
            get { return this.pending; }
            set
            {
                this.pending = value;
                this.RaisePropertyChanged("Pending");
            }
        }

        /// <summary>
        /// Public so derived types and callers can notify for property names of their own.
        /// </summary>
        public void RaisePropertyChanged(string propName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
