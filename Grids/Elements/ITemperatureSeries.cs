/*
 * Declares a named temperature series that exposes its plotted points, the current value and
 * tracked extremes, with separate calls to reset the extremes and to clear the data.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace Pelbemex.GarleDor.Grids.Elements
{
    public interface ITemperatureSeries
    {
        ObservableCollection<Point> DataPoints { get; }

        double CurrentTemperature { get; }

        double MaxTemperature { get; }
        
        double MinTemperature { get; }

        void ResetMinMax();

        void ClearData();

        String SeriesName { get; set; }
    }
}
