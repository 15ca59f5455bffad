using System.Windows;
using System.Windows.Controls;

namespace Pelbemex.GarleDor.Utility.TemplateSelectors
{
    /// <summary>
    /// Chooses the settings view's template for each property.
    /// </summary>
    public class SensorTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            throw new System.NotImplementedException();
        }
    }
}
