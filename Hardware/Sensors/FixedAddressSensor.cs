using System;
using System.Runtime.Serialization;

namespace Pelbemex.GarleDor.Hardware.Sensors
{
    /// <summary>
    /// A sensor whose bus address is fixed by its profile; adding it keeps that address.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://www.pelbemex.example/Pelbemex.GarleDor.Hardware.Sensors")]
    public class FixedAddressSensor : Sensor
    {
    }
}
