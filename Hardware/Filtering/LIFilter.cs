using Pelbemex.GarleDor.Hardware.PortInterfaces;
using Pelbemex.GarleDor.Hardware.Sensors;

namespace Pelbemex.GarleDor.Hardware.Filtering
{
    /// <summary>
    /// Matches port interfaces and sensors by their compatibility filters.
    /// </summary>
    public static class LIFilter
    {
        /// <summary>
        /// True when each side's CFilter is met by the other side's Filters; a missing CFilter
        /// asks for nothing.
        /// </summary>
        public static bool CheckFilter(PortInterface pi, Sensor s)
        {
            return (s.CFilter == null || s.CFilter.IsMetBy(pi.Filters))
                && (pi.CFilter == null || pi.CFilter.IsMetBy(s.Filters));
        }
    }
}
