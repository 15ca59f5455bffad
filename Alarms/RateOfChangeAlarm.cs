using Pelbemex.GarleDor.Utility.Converters;
using System;
using System.Runtime.Serialization;
using System.Windows;

namespace Pelbemex.GarleDor.Alarms
{
    [Serializable]
    [DataContractAttribute(Namespace = "http://www.vendor.example/Pelbemex.GarleDor.Alarms")]
    public class RateOfChangeAlarm : SoftAlarm
    {
        private float prevReference = 0;
        private double prevTime = 0;
        public override void RefProperty_ValueChanged(object sender, EventArgs e)
        {
            var now = DateTimeToDaysConverter.DateTimeToDays() * 86400d;
            var actualRef = (float) RefProperty.Value;
            // The rate is in units per second. The first call measures against a stored reading
            // and time of zero, since nothing earlier has been recorded.
            Reference = (float) ((actualRef - prevReference) / (now - prevTime));
            prevReference = actualRef;
            // The previous values must be updated only after the rate is computed, or the
            // difference would always be zero.
            prevTime = now;
            // Triggers are checked against the newly derived rate, not the raw reading.
            CheckTriggers();
        }
        public RateOfChangeAlarm(float hh, float h, float l, float ll) : base(hh, h, l, ll)
        {
        }
    }
}
