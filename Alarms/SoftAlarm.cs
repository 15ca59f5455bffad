/*
 * Grades a sensor reading against four fixed limits. Each change of the watched property copies
 * its Value into Reference and checks it at once. HH and LL are tested before H and L, so priority
 * 2 wins over 1. A reading back inside the limits triggers nothing, so the level already reached
 * stays until Reset.
 */
using System;
using System.Runtime.Serialization;

namespace Pelbemex.GarleDor.Alarms
{
    /// <summary>
    /// Priority 2 at or past HH or LL, 1 at or past H or L, in the property's engineering units.
    /// </summary>
    [Serializable]
    [DataContractAttribute(Namespace = "http://www.vendor.example/Pelbemex.GarleDor.Alarms")]
    public class SoftAlarm : StandardAlarm
    {
        public SoftAlarm(float hh, float h, float l, float ll)
        {
            this.HH = hh;
            this.H = h;
            this.L = l;
            this.LL = ll;
        }

        [DataMember]
        public float HH { get; set; }

        [DataMember]
        public float H { get; set; }

        [DataMember]
        public float L { get; set; }

        [DataMember]
        public float LL { get; set; }

        public override void RefProperty_ValueChanged(object sender, EventArgs e)
        {
            // Reads Value, where the base handler reads StorageValue.
            this.Reference = Convert.ToSingle(this.RefProperty.Value);
            this.CheckTriggers();
        }

        public override void CheckTriggers()
        {
            // With HH 80, H 70, L 10 and LL 0, a reading of 85 or -2 triggers 2, 75 triggers 1,
            // and 40 triggers nothing.
            if (this.Reference >= this.HH || this.Reference <= this.LL)
            {
                this.Trigger(2);
            }
            else if (this.Reference >= this.H || this.Reference <= this.L)
            {
                this.Trigger(1);
            }
        }
    }
}
