using System.Runtime.Serialization;

namespace Pelbemex.GarleDor.Hardware.Sensors.Properties
{
    using System;

    /// <summary>
    /// Dummy base class to allow derived generic property classes to be recorded as known types.
    /// Without this, WCF serialization fails because it tries to serialize the base class instead.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://www.pelbemex.co.uk/Pelbemex.GarleDor.Hardware.Sensors.Properties", IsReference = true)]
    [KnownType("GetKnownTypes")]
    public abstract class FlagOption
    {
        private static Type[] GetKnownTypes()
        {
            return new[] { typeof(FlagOption<byte>), typeof(FlagOption<ushort>), typeof(FlagOption<uint>) };
        }

        [DataMember] public string Value { get; set; }
        [DataMember] public virtual dynamic Key { get; set; }

        public FlagOption()
        {
        }
    }

    /// <summary>
    /// A generic selectable option class for use with AdvancedOption and StatusProperty classes.
    /// Bytes may be used to represent number multiple bits in a flag, allowing for custom flags.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://www.pelbemex.co.uk/Pelbemex.GarleDor.Hardware.Sensors.Properties")]
    public class FlagOption<T> : FlagOption
    {
        public FlagOption()
        {
        }

        public FlagOption(string value, T key)
        {
            Value = value;
            Key = key;
        }

        public override dynamic Key
        {
            // Casts to T on both get and set, so a key of the wrong type fails at runtime instead
            // of being stored.
            get { return (T)base.Key; }
            set { base.Key = (T)value; }
        }
    }
}
