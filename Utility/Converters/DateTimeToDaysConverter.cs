using System;

namespace Pelbemex.GarleDor.Utility.Converters
{
    /// <summary>
    /// Time as used on the graphs: days since DateTime's zero value, in UTC.
    /// </summary>
    public class DateTimeToDaysConverter
    {
        public static double DateTimeToDays()
        {
            return (DateTime.UtcNow - new DateTime()).TotalDays;
        }
    }
}
