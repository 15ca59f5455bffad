/*
 * Carries no data; CurrentUnits holds the new units.
 */
using System;

namespace Pelbemex.GarleDor.Utility.Converters
{
    public class TemperatureUnitsChangedEventArgs : EventArgs
    {
    }
}
