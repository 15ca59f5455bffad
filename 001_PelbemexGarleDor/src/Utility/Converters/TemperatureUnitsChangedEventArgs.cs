using System;

namespace Pelbemex.GarleDor.Utility.Converters
{
    public class TemperatureUnitsChangedEventArgs : EventArgs
    {
        public TemperatureUnitsChangedEventArgs(FloatToStringCelciusConverter.TemperatureUnits2 units)
        {
            this.Units = units;
        }

        public FloatToStringCelciusConverter.TemperatureUnits2 Units { get; private set; }
    }
}
