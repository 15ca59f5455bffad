/*
 * Records a time series of one property's values: each ValueChanged event appends a point to
 * DataPoints, and anyone observing that ObservableCollection is told of each addition.
 */
using Pelbemex.GarleDor.Hardware.Sensors.Properties;
using Pelbemex.GarleDor.Utility.Converters;
using System;
using System.Windows;

namespace Pelbemex.GarleDor.Grids.Elements
{
    public class PropertyValueChangeLogger
    {
        public BaseProperty Property {
            get { return prop; }
            // Detaching from the previous property first stops it from adding points, but
            // DataPoints is not cleared, so points from both properties end up in one series.
            set {
                if (prop != null)
                {
                    prop.ValueChanged -= Prop_ValueChanged;
                }
                prop = value;
                prop.ValueChanged += Prop_ValueChanged;
            }
        }
        private BaseProperty prop;
        public System.Collections.ObjectModel.ObservableCollection<Point> DataPoints;
        public PropertyValueChangeLogger(BaseProperty prop)
        {
            this.prop = prop;
            DataPoints = new System.Collections.ObjectModel.ObservableCollection<Point>();
            prop.ValueChanged += Prop_ValueChanged;
        }

        private void Prop_ValueChanged(object sender, EventArgs e)
        {
            // X is whatever DateTimeToDays returns at the moment the event is handled.
            double xVal = DateTimeToDaysConverter.DateTimeToDays();
            double yVal = Convert.ToDouble(prop.Value);
            DataPoints.Add(new Point(xVal, yVal));
        }
    }
}
