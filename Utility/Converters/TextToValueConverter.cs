using System;
using System.Globalization;
using System.Windows.Data;

namespace Pelbemex.GarleDor.Utility.Converters
{
    /// <summary>
    /// Shows a property's value as text and turns edited text back into the type given as the
    /// converter parameter: a property's Value is typed object, and a LimitedProperty takes only a
    /// boxed value of its own type. Text that does not convert throws, which a binding with
    /// ValidatesOnExceptions shows as its error.
    /// </summary>
    public class TextToValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToString(value, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ChangeType(value, (Type)parameter, culture);
        }
    }
}
