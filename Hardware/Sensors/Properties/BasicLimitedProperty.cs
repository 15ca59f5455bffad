/*
 * A limited property whose raw storage value mirrors Value; its limits come from the constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Pelbemex.GarleDor.Hardware.Sensors.Properties
{
    /// <summary>
    /// A limited property whose storage value is its value.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://www.pelbemex.example/Pelbemex.GarleDor.Hardware.Sensors.Properties")]
    public class BasicLimitedProperty<T> : LimitedProperty<T>
    {
        public BasicLimitedProperty(long id, T min, T max)
            : base(id)
        {
            this.MinValue = min;
            this.MaxValue = max;
        }

        public override object StorageValue
        {
            get
            {
                // Copies Value into storage on each read, so a direct change to Value is seen
                // here.
                base.StorageValue = base.Value;
                return base.StorageValue;
            }
            set
            {
                // The dynamic cast converts at run time, e.g. a boxed int 5 becomes a byte 5 when
                // T is byte.
                this.Value = (T)(dynamic)value;
                base.StorageValue = this.Value;
            }
        }
    }
}
