/*
 * Formats a Celsius reading for display in one of three units. The chosen unit is a static setting
 * shared by the whole process. Setting CurrentUnits raises a static event, with a null sender,
 * that listeners can use to re-evaluate bindings. The static Convert does the arithmetic,
 * GetCurrentUnits gives the suffix, and the binding method joins the two with one decimal place.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Pelbemex.GarleDor.Utility.Converters
{
    /// <summary>
    /// Shows a temperature in degrees Celsius in the units chosen in the main settings.
    /// </summary>
    public class FloatToStringCelciusConverter : IValueConverter
    {
        public enum TemperatureUnits2
        {
            Celsius,
            Fahrenheit,
            Kelvin
        }

        private static TemperatureUnits2 currentUnits = TemperatureUnits2.Celsius;

        public static event EventHandler<TemperatureUnitsChangedEventArgs> TemperatureUnitsChanged;

        public static TemperatureUnits2 CurrentUnits
        {
            get { return currentUnits; }
            set
            {
                currentUnits = value;
                // The event is raised on every set, even when the value is unchanged.
                TemperatureUnitsChanged?.Invoke(null, new TemperatureUnitsChangedEventArgs());
            }
        }

        /// <summary>
        /// Converts degrees Celsius to the current units. A difference (absolute false) is only
        /// scaled, a temperature is also offset.
        /// </summary>
        public static double Convert(double value, bool absolute)
        {
            switch (CurrentUnits)
            {
                case TemperatureUnits2.Fahrenheit:
                    // For example, a reading of 25 °C gives 25 × 9 / 5 + 32 = 77 °F, while a
                    // difference of 25 degrees gives 45.
                    return value * 9 / 5 + (absolute ? 32 : 0);
                case TemperatureUnits2.Kelvin:
                    // A reading of 25 °C gives 298.15 K, while a difference keeps its size.
                    return value + (absolute ? 273.15 : 0);
                default:
                    return value;
            }
        }

        public static string GetCurrentUnits()
        {
            switch (CurrentUnits)
            {
                case TemperatureUnits2.Fahrenheit:
                    return "°F";
                case TemperatureUnits2.Kelvin:
                    return "K";
                default:
                    return "°C";
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "";
            }
            double t = System.Convert.ToDouble(value);
            if (double.IsNaN(t) || double.IsInfinity(t))
            {
                // A NaN or infinite reading is shown as a dash instead of a number.
                return "-";
            }
            // For example, 21.5 in Fahrenheit with an English culture gives "70.7 °F".
            return Convert(t, true).ToString("0.0", culture) + " " + GetCurrentUnits();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is for display only, so a binding that writes back throws.
            throw new NotSupportedException();
        }
    }
}
