using System;
using System.Runtime.Serialization;

namespace Pelbemex.GarleDor.Hardware.Sensors.Properties
{
    /// <summary>
    /// A property whose value is of type T.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://www.pelbemex.example/Pelbemex.GarleDor.Hardware.Sensors.Properties", IsReference = true)]
    public abstract class Property<T> : BaseProperty
    {
    }
}
