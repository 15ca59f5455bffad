using Pelbemex.GarleDor.Alarms;
using Pelbemex.GarleDor.Dialogs;
using Pelbemex.GarleDor.Hardware.Sensors;
using Pelbemex.GarleDor.Utility.Converters;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Pelbemex.GarleDor.Grids.Elements
{
    /// <summary>
    /// A sensor's tile: its name, its current temperature and its alarm state.
    /// </summary>
    public partial class SensorViewControl : UserControl, IGridElement, ITemperatureSeries, INotifyPropertyChanged
    {
        private PropertyValueChangeLogger logger;
        private string sensorName;
        private bool isExpanded;
        private int highestAlarmPriority = -1;
        private int x;
        private int y;
        private int rows = 1;
        private int columns = 1;
        private Brush colour;
        private double maxTemperature = double.NegativeInfinity;
        private double minTemperature = double.PositiveInfinity;

        /// <summary>
        /// Readings and alarms change on the port interface's worker thread. Both are passed to the
        /// UI dispatcher, so DataPoints and HighestAlarmPriority change only on the UI thread,
        /// where the group, the graphs and the bindings read them.
        /// </summary>
        public SensorViewControl(Sensor sensor)
        {
            this.Sensor = sensor;
            this.sensorName = sensor.Name;
            this.DataPoints = new ObservableCollection<Point>();
            this.logger = new PropertyValueChangeLogger(sensor.Temperature);
            this.logger.DataPoints.CollectionChanged += this.Logger_DataPointsChanged;
            foreach (StandardAlarm alarm in sensor.Alarms)
            {
                alarm.PropertyChanged += this.Alarm_PropertyChanged;
            }
            this.UpdateHighestAlarmPriority();
            FloatToStringCelciusConverter.TemperatureUnitsChanged += this.FloatToStringCelciusConverter_TemperatureUnitsChanged;

            this.DataContext = this;
            InitializeComponent();
        }

        public Sensor Sensor { get; private set; }

        public ISensorGroup ParentGroup { get; set; }

        public GridView ParentGridView { get; set; }

        public string SensorName
        {
            get { return this.sensorName; }
            set
            {
                this.sensorName = value;
                this.RaisePropertyChanged("SensorName");
            }
        }

        /// <summary>
        /// The series of a sensor is named after its tile.
        /// </summary>
        public string SeriesName
        {
            get { return this.SensorName; }
            set { this.SensorName = value; }
        }

        /// <summary>
        /// Set by the group while the tile fills the group's expanded grid.
        /// </summary>
        public bool IsExpanded
        {
            get { return this.isExpanded; }
            set
            {
                this.isExpanded = value;
                this.RaisePropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// The highest priority among the sensor's alarms; -1 while none has triggered.
        /// </summary>
        public int HighestAlarmPriority
        {
            get { return this.highestAlarmPriority; }
        }

        public int X
        {
            get { return this.x; }
            set
            {
                this.x = value;
                this.GridElementPositionChangedEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public int Y
        {
            get { return this.y; }
            set
            {
                this.y = value;
                this.GridElementPositionChangedEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public int Rows
        {
            get { return this.rows; }
            set
            {
                this.rows = value;
                this.GridElementSizeChangedEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public int Columns
        {
            get { return this.columns; }
            set
            {
                this.columns = value;
                this.GridElementSizeChangedEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public Brush Colour
        {
            get { return this.colour; }
            set
            {
                this.colour = value;
                this.RaisePropertyChanged("Colour");
            }
        }

        public ObservableCollection<Point> DataPoints { get; private set; }

        /// <summary>
        /// The last reading in degrees Celsius; NaN before the first one.
        /// </summary>
        public double CurrentTemperature
        {
            get
            {
                if (this.DataPoints.Count == 0)
                {
                    return double.NaN;
                }
                return this.DataPoints[this.DataPoints.Count - 1].Y;
            }
        }

        public double MaxTemperature
        {
            get { return this.maxTemperature; }
        }

        public double MinTemperature
        {
            get { return this.minTemperature; }
        }

        public event EventHandler GridElementSizeChangedEvent;
        public event EventHandler GridElementPositionChangedEvent;
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propName)
        {
            if (this.PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Min and max go back to infinities, so the next reading becomes both.
        /// </summary>
        public void ResetMinMax()
        {
            this.minTemperature = double.PositiveInfinity;
            this.maxTemperature = double.NegativeInfinity;
            this.RaisePropertyChanged("MinTemperature");
            this.RaisePropertyChanged("MaxTemperature");
        }

        public void ClearData()
        {
            this.DataPoints.Clear();
            this.RaisePropertyChanged("CurrentTemperature");
        }

        /// <summary>
        /// Runs on the thread that set the temperature, the interface's worker.
        /// </summary>
        private void Logger_DataPointsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (Point p in e.NewItems)
            {
                this.Dispatcher.BeginInvoke(new Action(() => this.AddDataPoint(p)));
            }
        }

        private void AddDataPoint(Point p)
        {
            if (p.Y > this.maxTemperature)
            {
                this.maxTemperature = p.Y;
                this.RaisePropertyChanged("MaxTemperature");
            }
            if (p.Y < this.minTemperature)
            {
                this.minTemperature = p.Y;
                this.RaisePropertyChanged("MinTemperature");
            }
            this.DataPoints.Add(p);
            this.RaisePropertyChanged("CurrentTemperature");
        }

        private void Alarm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Priority")
            {
                this.Dispatcher.BeginInvoke(new Action(this.UpdateHighestAlarmPriority));
            }
        }

        /// <summary>
        /// A notification is raised only on a real change; the group listens for it.
        /// </summary>
        private void UpdateHighestAlarmPriority()
        {
            int hap = -1;
            foreach (StandardAlarm alarm in this.Sensor.Alarms)
            {
                if (alarm.Priority > hap) hap = alarm.Priority;
            }
            if (this.highestAlarmPriority != hap)
            {
                this.highestAlarmPriority = hap;
                this.RaisePropertyChanged("HighestAlarmPriority");
            }
        }

        /// <summary>
        /// The displayed values are converted to the chosen units, so they are shown again.
        /// </summary>
        private void FloatToStringCelciusConverter_TemperatureUnitsChanged(object sender, TemperatureUnitsChangedEventArgs e)
        {
            this.RaisePropertyChanged("CurrentTemperature");
            this.RaisePropertyChanged("MinTemperature");
            this.RaisePropertyChanged("MaxTemperature");
        }

        /// <summary>
        /// In edit mode, pressing on the tile starts a Move drag that a group or a graph takes.
        /// Marking the event handled keeps the group's OnMouseDown from starting a Resize drag.
        /// The second press of a double click starts no drag.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if ((Application.Current.MainWindow as MainWindow).EditMode && e.ClickCount == 1)
            {
                DragDrop.DoDragDrop(this, new GridElementDataObject(this, GridElementAction.Move, e.GetPosition(this)), DragDropEffects.Move);
            }

            e.Handled = true;
            base.OnMouseDown(e);
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            this.OpenSettings();
            base.OnMouseDoubleClick(e);
        }

        /// <summary>
        /// The settings view is itself the tab's item, because its Done button removes itself
        /// from the tabs' Items. The tab item made for it is then given the sensor's name.
        /// </summary>
        public void OpenSettings()
        {
            TabControl tabControl = (Application.Current.MainWindow as MainWindow).MainTabControl;
            SettingsDialog settingsDialog = new SettingsDialog(this);
            tabControl.Items.Add(settingsDialog);
            TabItem tabItem = tabControl.ItemContainerGenerator.ContainerFromItem(settingsDialog) as TabItem;
            if (tabItem != null)
            {
                tabItem.Header = this.SensorName;
            }
            tabControl.SelectedItem = settingsDialog;
        }
    }
}
