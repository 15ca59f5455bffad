using Pelbemex.GarleDor.Hardware.Sensors.Properties;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Pelbemex.GarleDor.Utility.TemplateSelectors
{
    /// <summary>
    /// Chooses the settings view's template for each property from the templates of the settings
    /// view's resources: a flag is chosen from its options, a status is shown as text, and a
    /// limited property is typed in, with the template of its value type.
    /// </summary>
    public class SensorTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            string key;
            if (item is FlagProperty)
            {
                key = "flagPropertyTemplate";
            }
            else if (item is StatusProperty)
            {
                key = "statusPropertyTemplate";
            }
            else
            {
                Type t = item.GetType();
                while (!t.IsGenericType || t.GetGenericTypeDefinition() != typeof(LimitedProperty<>))
                {
                    t = t.BaseType;
                }
                key = "limitedPropertyTemplate" + t.GetGenericArguments()[0].Name;
            }
            return (container as FrameworkElement).FindResource(key) as DataTemplate;
        }
    }
}
