using Pelbemex.GarleDor.Hardware.Sensors.Properties;
using System;
using System.Runtime.Serialization;

namespace Pelbemex.GarleDor.Hardware.Sensors
{
    /// <summary>
    /// One channel of a many-channel device: its registers lie at its channel's offset.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://www.pelbemex.example/Pelbemex.GarleDor.Hardware.Sensors")]
    public class ChannelSensor : Sensor
    {
        [DataMember]
        public long ChannelOffset { get; set; }

        public override long GetRegister(BaseProperty property)
        {
            return property.Id + this.ChannelOffset;
        }
    }
}
