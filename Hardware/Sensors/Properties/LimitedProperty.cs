namespace Pelbemex.GarleDor.Hardware.Sensors.Properties
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A property whose value is limited to a range.
    /// </summary>
    /// <typeparam name="T"> Generic </typeparam>
    [Serializable]
    [DataContract(Namespace = "http://www.vendor.example/Pelbemex.GarleDor.Hardware.Sensors.Properties")]
    [KnownType("GetKnownTypes")]
    public abstract class LimitedProperty<T> : Property<T>
    {
        /// <summary>
        /// The get known types.
        /// </summary>
        /// <returns>
        /// System Type
        /// </returns>
        private static Type[] GetKnownTypes()
        {
            // Lists the concrete subclasses the data-contract serializer must accept where a
            // LimitedProperty is declared.
            return new[]
                       {
                           typeof(ScaledProperty<byte>), typeof(ScaledProperty<ushort>), typeof(ScaledProperty<uint>), typeof(ScaledProperty<short>), typeof(ScaledProperty<int>), typeof(BasicLimitedProperty<byte>),
                           typeof(BasicLimitedProperty<ushort>), typeof(BasicLimitedProperty<uint>), typeof(BasicLimitedProperty<short>), typeof(BasicLimitedProperty<int>)
                       };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LimitedProperty{T}"/> class.
        /// </summary>
        public LimitedProperty()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LimitedProperty{T}"/> class.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        public LimitedProperty(long id)
        {
            this.Id = id;
        }

        /// <summary>
        /// Gets or sets the min value.
        /// </summary>
        [DataMember]
        public object MinValue { get; set; }

        /// <summary>
        /// Gets or sets the max value.
        /// </summary>
        [DataMember]
        public object MaxValue { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public override object Value
        {
            get
            {
                // Casting to T means the getter throws if the stored value is null and T is a
                // value type.
                return (T)base.Value;
            }

            set
            {
                // Casting first means a value that is not a boxed T throws InvalidCastException
                // before any limit check.
                var newValue = (T)value;
                // The range check runs only when both limits are set; if either is null, any value
                // of type T is stored unchecked.
                if (this.MinValue != null && this.MaxValue != null)
                {
                    // Uses dynamic comparison so the >= and <= operators resolve at run time
                    // against the boxed limits; both bounds are inclusive, so a value equal to
                    // MinValue or MaxValue is accepted.
                    if (newValue >= (dynamic)this.MinValue && newValue <= (dynamic)this.MaxValue)
                    {
                        base.Value = newValue;
                    }
                    else
                    {
                        // A rejected value leaves the stored value unchanged.
                        throw new Exception($"Value must be between {this.MinValue} and {this.MaxValue}.");
                    }
                }
                else
                {
                    base.Value = newValue;
                }
            }
        }
    }
}
