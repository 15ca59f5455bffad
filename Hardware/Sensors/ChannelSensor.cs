using System;
using System.Runtime.Serialization;

namespace Pelbemex.GarleDor.Hardware.Sensors
{
    /// <summary>
    /// One channel of a many-channel device.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://www.pelbemex.example/Pelbemex.GarleDor.Hardware.Sensors")]
    public class ChannelSensor : Sensor
    {
    }
}
