using Pelbemex.GarleDor.Hardware.Sensors;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Pelbemex.GarleDor.Grids.Elements
{
    /// <summary>
    /// A sensor's tile.
    /// </summary>
    public partial class SensorViewControl : UserControl, IGridElement, ITemperatureSeries, INotifyPropertyChanged
    {
        public SensorViewControl(Sensor sensor)
        {
            this.Sensor = sensor;
            this.DataContext = this;
            InitializeComponent();
        }

        public Sensor Sensor { get; private set; }
        public ISensorGroup ParentGroup { get; set; }
        public string SensorName { get; set; }
        public bool IsExpanded { get; set; }
        public int HighestAlarmPriority { get; private set; } = -1;

        public int X { get; set; }
        public int Y { get; set; }
        public int Rows { get; set; } = 1;
        public int Columns { get; set; } = 1;
        public Brush Colour { get; set; }
        public GridView ParentGridView { get; set; }

        public ObservableCollection<Point> DataPoints { get; private set; } = new ObservableCollection<Point>();
        public double CurrentTemperature { get { throw new NotImplementedException(); } }
        public double MaxTemperature { get { throw new NotImplementedException(); } }
        public double MinTemperature { get { throw new NotImplementedException(); } }
        public string SeriesName { get; set; }

        public event EventHandler GridElementSizeChangedEvent;
        public event EventHandler GridElementPositionChangedEvent;
        public event PropertyChangedEventHandler PropertyChanged;

        public void ResetMinMax()
        {
            throw new NotImplementedException();
        }

        public void ClearData()
        {
            throw new NotImplementedException();
        }
    }
}
