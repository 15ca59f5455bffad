/*
 * Checks two alarm types against a scaled temperature. SoftAlarm's priority must follow the value
 * into its bands and then hold the highest one reached until Reset. RateOfChangeAlarm must stay
 * quiet on a repeated value and fire on a jump.
 */
using Pelbemex.GarleDor.Alarms;
using Pelbemex.GarleDor.Hardware.Sensors.Properties;
using Xunit;

namespace GarleDor.Tests
{
    public class AlarmTests
    {
        [Fact]
        public void SoftAlarmPriorityFollowsItsThresholdsAndIsKeptUntilReset()
        {
            var t = new ScaledProperty<short>(0, 10f, 0f);
            var alarm = new SoftAlarm(80, 60, 10, 0) { RefProperty = t };

            t.Value = 30f;
            // A priority of -1 means no alarm; Reset below returns to it.
            Assert.Equal(-1, alarm.Priority);
            t.Value = 65f;
            Assert.Equal(1, alarm.Priority);
            t.Value = -5f;
            // -5 lies below the 0 threshold and gives priority 2, the highest value asserted here.
            Assert.Equal(2, alarm.Priority);
            t.Value = 30f;
            // Back at 30 the priority stays 2, so it is kept and doesn't follow the value down.
            Assert.Equal(2, alarm.Priority);
            alarm.Reset();
            Assert.Equal(-1, alarm.Priority);
        }

        [Fact]
        public void RateOfChangeAlarmTriggersOnAFastRiseAndNotOnASteadyValue()
        {
            var steady = new ScaledProperty<short>(0, 10f, 0f);
            var rising = new ScaledProperty<short>(0, 10f, 0f);
            var steadyAlarm = new RateOfChangeAlarm(1, 0.5f, -0.5f, -1) { RefProperty = steady };
            var risingAlarm = new RateOfChangeAlarm(1, 0.5f, -0.5f, -1) { RefProperty = rising };

            for (int i = 0; i < 3; i++)
            {
                // The same value three times gives a rate of zero.
                steady.Value = 20f;
            }
            rising.Value = 20f;
            // This is a jump of 10 between two consecutive values, the same setup that leaves the
            // steady alarm quiet.
            rising.Value = 30f;

            Assert.Equal(-1, steadyAlarm.Priority);
            Assert.Equal(2, risingAlarm.Priority);
        }
    }
}
