/*
 * Declares a serializable data-contract alarm type that keeps all of StandardAlarm's behaviour
 * unchanged.
 */
using System;
using System.Runtime.Serialization;

namespace Pelbemex.GarleDor.Alarms
{
    [Serializable]
    [DataContractAttribute(Namespace = "http://www.vendor.example/Pelbemex.GarleDor.Alarms")]
    public class HardAlarm : StandardAlarm
    {
        public HardAlarm()
        {
        }
    }
}
