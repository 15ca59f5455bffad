/*
 * Provides the header cell of a sensor group. It shows the group name and units, holds the group's
 * temperature series with its running minimum and maximum, and carries commands that expand the
 * group view and reset that range. Most of its state belongs to the owning group: Colour reads and
 * writes the parent's brush, ToggleExpansion asks the GroupViewControl to move this header between
 * its grids, and a mouse-down in edit mode drags the whole group. GroupViewControl.dataPointAdded
 * appends the points and widens the range, and ResetMinMax returns it to its starting infinities.
 */
using Pelbemex.GarleDor.Utility.Converters;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Pelbemex.GarleDor.Grids.Elements
{
    /// <summary>
    /// Interaction logic for HeaderViewControl.xaml
    /// </summary>
    [DataContract(Namespace = "http://www.pelbemex.co.uk", IsReference = true)]
    public partial class HeaderViewControl : UserControl, IGridElement, INotifyPropertyChanged, ITemperatureSeries
    {
        /// <summary>
        /// Used only while no parent group is set.
        /// </summary>
        private Brush colour;


        private ICommand expandViewCommand;
        private string groupName;
        private Point startPoint;

        public GridView ParentGridView { get; set; }

        public event EventHandler GridElementSizeChangedEvent;
        public event EventHandler GridElementPositionChangedEvent;
        [DataMember]
        public ISensorGroup ParentGroup { get; set; }
        [DataMember]
        public int X { get; set; }
        [DataMember]
        public int Y { get; set; }

        [DataMember]
        public int Rows { get; set; } = 1;
        [DataMember]
        public int Columns { get; set; } = 1;
        [DataMember]
        public Brush Colour
        {
            get
            {
                // ParentGroup is cast to IGridElement, so the parent must implement both
                // interfaces, as GroupViewControl does.
                if (ParentGroup != null)
                {
                    return (ParentGroup as IGridElement).Colour;
                }
                else
                {
                    return this.colour;
                }
            }
            // Without a parent group the value is kept here.
            set
            {
                if (ParentGroup != null)
                {
                    (ParentGroup as IGridElement).Colour = value;
                }
                else
                {
                    this.colour = value;
                }
            }
        }

        /// <summary>
        /// Exposes GraphViewControl.darkColours as the list of group colours.
        /// </summary>
        public List<Brush> GroupColours
        {
            get
            {
                return GraphViewControl.darkColours;
            }
        }

        /// <summary>
        /// Built once and reused; the relay runs ToggleExpansion and carries the Technician access
        /// level.
        /// </summary>
        public ICommand ExpandViewCommand
        {
            get
            {
                if (expandViewCommand == null)
                {
                    expandViewCommand = new UserAccessRelayCommand(new Action(this.ToggleExpansion), UserManager.AccessLevels.Technician);
                }
                return expandViewCommand;
            }
        }

        /// <summary>
        /// Does nothing without a parent group. The parent must be a GroupViewControl, because the
        /// cast result is dereferenced. After the move, IsExpanded mirrors the group's flag, which
        /// ExpandGridElement and CollapseGridElement set.
        /// </summary>
        public void ToggleExpansion()
        {
            if (ParentGroup != null)
            {
                GroupViewControl gvc = (ParentGroup as GroupViewControl);
                if (gvc.IsViewExpanded)
                {
                    gvc.CollapseGridElement(this);
                }
                else
                {
                    gvc.ExpandGridElement(this);
                }
                IsExpanded = gvc.IsViewExpanded;
                RaisePropertyChanged("IsExpanded");
            }
        }

        public bool IsExpanded { get; set; }

        public string CurrentUnits
        {
            get
            {
                return FloatToStringCelciusConverter.GetCurrentUnits();
            }
        }

        /// <summary>
        /// A null name reads as an empty string, and that empty string is stored so later reads
        /// return it directly.
        /// </summary>
        public string GroupName 
        {
            get
            {
                if (this.groupName == null) this.groupName = "";
                return groupName;
            }
            set
            {
                this.groupName = value; 
                RaisePropertyChanged("GroupName");
            }
        }

        /// <summary>
        /// The series name always follows GroupName; values written to SeriesName are discarded.
        /// </summary>
        public string SeriesName 
        { 
            get
            {
                return GroupName;
            } 
            set {
            
            }
        }

     
        /// <summary>
        /// DataPoints is created first, so it is not null once construction ends. The control
        /// subscribes to the static units-changed event and to the main window's edit-mode change,
        /// which needs the main window to be a MainWindow.
        /// </summary>
        public HeaderViewControl()
        {
            DataPoints = new ObservableCollection<Point>();
            FloatToStringCelciusConverter.TemperatureUnitsChanged += FloatToStringCelciusConverter_TemperatureUnitsChanged;
            (Application.Current.MainWindow as MainWindow).EditModeChanged += HeaderViewControl_EditModeChanged;
            this.DataContext = this;
            InitializeComponent();

        }



        /// <summary>
        /// Setting this writes the main window's flag, so it changes edit mode for the whole
        /// window, not just this header.
        /// </summary>
        public bool EditMode
        {
            get
            {
                return (Application.Current.MainWindow as MainWindow).EditMode;
            }
            set
            {
                (Application.Current.MainWindow as MainWindow).EditMode = value;
                RaisePropertyChanged("EditMode");
            }
        }

        private void HeaderViewControl_EditModeChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged("EditMode");
        }

        /// <summary>
        /// CurrentUnits asks the converter on every read, so raising it is enough to refresh the
        /// label.
        /// </summary>
        private void FloatToStringCelciusConverter_TemperatureUnitsChanged(object sender, TemperatureUnitsChangedEventArgs e)
        {
            RaisePropertyChanged("CurrentUnits");
        }

        public void RaisePropertyChanged(string propName)
        {
            if (this.PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A sensor dropped on the header moves into the header's group. Unlike
        /// GroupViewControl.OnDrop, a sensor already in that group leaves the event unhandled.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            IGridElement ge = (e.Data.GetData(typeof(GridElementDataObject)) as GridElementDataObject)?.Data;
            if (ge is SensorViewControl)
            {
                SensorViewControl svc = ge as SensorViewControl;

                if (svc.ParentGroup != this.ParentGroup)
                {
                    SensorGroupManager.MoveSensorView(svc, ParentGroup);
                    e.Handled = true;
                }

            }

            
            base.OnDrop(e);
        }

        /// <summary>
        /// In edit mode, a press drags the parent group rather than the header, with the Move
        /// action and the press point relative to the group. The event is marked handled whether or
        /// not a drag starts.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            GroupViewControl gvc = (ParentGroup as GroupViewControl);
            if (gvc != null && gvc.ParentGridView.ParentGridViewManager.EditMode)
            {
                DragDrop.DoDragDrop(this, new GridElementDataObject(gvc, GridElementAction.Move, e.GetPosition(gvc)), DragDropEffects.Move);
            }

            e.Handled = true;
            base.OnMouseDown(e);
        }

        public ObservableCollection<Point> DataPoints { get; set; }

        /// <summary>
        /// Reading this throws while there are no points, or while the last point is NaN.
        /// </summary>
        public double CurrentTemperature 
        { 
            get
            {
                if (DataPoints.Count == 0) {throw new Exception("No data points to average!");}
                else
                {
                    double currentTemp = DataPoints.Last().Y;
                    if (double.IsNaN(currentTemp))
                    {
                        throw new Exception("No valid data point available!");
                    }
                    else
                    {
                        return currentTemp;
                    }
                }
            }
        }

        private double deadZone = 30.0;

        /// <summary>
        /// With infinite starting values, the first added point becomes both the minimum and the
        /// maximum; a range still at these values means no point has arrived since the last reset.
        /// </summary>
        private double maxTemperature = double.NegativeInfinity;
        private double minTemperature = double.PositiveInfinity;

        /// <summary>
        /// These setters raise nothing, so callers raise MinTemperature or MaxTemperature
        /// themselves, as dataPointAdded and ResetMinMax do.
        /// </summary>
        public double MaxTemperature
        {
            get { return maxTemperature; }
            set { maxTemperature = value; }
        }

        public double MinTemperature
        {
            get { return minTemperature; }
            set { minTemperature = value; }
        }

        public void ResetMinMax()
        {
            this.MinTemperature = double.PositiveInfinity;
            this.MaxTemperature = double.NegativeInfinity;
            this.RaisePropertyChanged("MinTemperature");
            this.RaisePropertyChanged("MaxTemperature");
        }

        /// <summary>
        /// Each read returns a new command wrapping this header.
        /// </summary>
        public ICommand ResetCommand
        {
            get
            {
                return new ResetMinMaxCommand(this);
            }
        }

        public class ResetMinMaxCommand : ICommand
        {
            HeaderViewControl headerViewControl;
            public event EventHandler CanExecuteChanged;

            /// <summary>
            /// Always executable, so a reset is never disabled.
            /// </summary>
            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                this.headerViewControl.ResetMinMax();
            }

            public ResetMinMaxCommand(HeaderViewControl hvc)
            {
                this.headerViewControl = hvc;
            }
        }

        /// <summary>
        /// Only the points are cleared; MinTemperature and MaxTemperature keep their values until
        /// ResetMinMax.
        /// </summary>
        public void ClearData()
        {
            this.DataPoints.Clear();
        }
    }
}
