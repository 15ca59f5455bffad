/*
 * Presents one group of sensor views as a grid element. It holds a header cell and sensor cells
 * laid out by an ordered resolver, plus a second grid that shows a single expanded element. Adding
 * sensors to or removing them from SensorViewControls drives the layout through
 * SensorViewControls_CollectionChanged, which also hooks each sensor's data points and property
 * changes. Each change to a member's DataPoints makes dataPointAdded append a mean temperature
 * point to the header's series. Each HighestAlarmPriority change is folded into the group's own
 * maximum. ExpandGridElement and CollapseGridElement move one element between the two grids, and
 * CurrentGroupViewGrid returns whichever grid applies.
 */
using Pelbemex.GarleDor.Grids.Resolvers;
using Pelbemex.GarleDor.Utility.Converters;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Pelbemex.GarleDor.Grids.Elements
{
    [DataContract(Namespace="http://www.pelbemex.co.uk", IsReference=true)]
    public partial class GroupViewControl : UserControl, IGridElement, ISensorGroup, INotifyPropertyChanged
    {
        private ObservableCollection<SensorViewControl> sensorViewControls;
        private HeaderViewControl headerView;
        /// <summary>
        /// Selects which grid CurrentGroupViewGrid returns, and forces SensorVisible to 1 while
        /// true.
        /// </summary>
        private bool isViewExpanded;
        private int x;
        private int y;
        public Point offset;
        /// <summary>
        /// The group's own layout size; CollapseGridElement copies these back onto GroupViewGrid so
        /// the normal grid regains this size after an element returns to it.
        /// </summary>
        private int rows = 1;
        private int columns = 1;
        private Brush colour = Brushes.Maroon;
        /// <summary>
        /// A value of -1 means no member reports a priority above -1; Svc_PropertyChanged starts
        /// its maximum from the same value, so an empty group reports -1.
        /// </summary>
        private int highestAlarmPriority = -1;
        /// <summary>
        /// Created on first read with the change handler attached, so every add or remove made
        /// through this collection passes through SensorViewControls_CollectionChanged.
        /// </summary>
        public ObservableCollection<SensorViewControl> SensorViewControls
        {
            get
            {
                if (sensorViewControls == null)
                {
                    sensorViewControls = new ObservableCollection<SensorViewControl>();
                    sensorViewControls.CollectionChanged += new NotifyCollectionChangedEventHandler(SensorViewControls_CollectionChanged);
                }
                return sensorViewControls;
            }
            set
            {
                // The handler is detached from the old list so later changes to it no longer lay
                // out this group; value must not be null, since the next lines subscribe to it.
                if (sensorViewControls != null) sensorViewControls.CollectionChanged -= new NotifyCollectionChangedEventHandler(SensorViewControls_CollectionChanged);
                sensorViewControls = value;
                sensorViewControls.CollectionChanged += new NotifyCollectionChangedEventHandler(SensorViewControls_CollectionChanged);

                // Items already in the new list raise no CollectionChanged, so this setter neither
                // places them in the grid nor hooks their events; only the counts are refreshed.
                RaisePropertyChanged("SensorTotal");
                RaisePropertyChanged("SensorVisible");
                RaisePropertyChanged("SensorVisibleBackground");
            }
        }

        public HeaderViewControl HeaderView
        {
            get
            {
                // The header is created on first read and bound to this group, so its Colour reads
                // this group's brush; it is then told to refresh Colour now that its parent is
                // set.
                if (headerView == null)
                {
                    headerView = new HeaderViewControl();
                    headerView.ParentGroup = this;
                    headerView.RaisePropertyChanged("Colour");
                    headerView.PropertyChanged += new PropertyChangedEventHandler(HeaderView_PropertyChanged);
                }
                return headerView;
            }
            set
            {
                // Swapping headers moves the subscription to the new header and points its parent
                // at this group.
                if (headerView != null) headerView.PropertyChanged -= new PropertyChangedEventHandler(HeaderView_PropertyChanged);
                headerView = value;
                headerView.ParentGroup = this;
                headerView.RaisePropertyChanged("Colour");
                headerView.PropertyChanged += new PropertyChangedEventHandler(HeaderView_PropertyChanged);
            }
        }

        public GridView GroupViewGrid { get; set; }
        public GridView ExpandedGroupViewGrid { get; set; }

        /// <summary>
        /// A read also builds the normal grid on first use: a 1x1 ordered grid whose first element
        /// is the header. While expanded, it returns ExpandedGroupViewGrid, which exists only after
        /// ExpandGridElement has run.
        /// </summary>
        public GridView CurrentGroupViewGrid
        {
            get
            {
                if (GroupViewGrid == null)
                {
                    GroupViewGrid = new GridView(1, 1);
                    GroupViewGrid.Resolver = new OrderedGridResolver(GroupViewGrid);
                    GroupViewGrid.AddGridElement(HeaderView);
                }
                if (IsViewExpanded) return ExpandedGroupViewGrid;
                else return GroupViewGrid;
            }

            // The setter replaces only the normal grid, even while the expanded grid is showing.
            set
            {
                GroupViewGrid = value;
                RaisePropertyChanged("CurrentGroupViewGrid");
            }
        }

        public bool IsViewExpanded
        {
            get { return this.isViewExpanded; }
            set
            {
                // Raising CurrentGroupViewGrid lets bindings switch between the two grids; the
                // visible-count properties also depend on this flag.
                isViewExpanded = value;
                RaisePropertyChanged("IsViewExpanded");
                RaisePropertyChanged("CurrentGroupViewGrid");
                RaisePropertyChanged("SensorVisible");
                RaisePropertyChanged("SensorVisibleBackground");
            }
        }

        /// <summary>
        /// Moves ge from the normal grid into the expanded grid, creating that grid the first time.
        /// Any failure to remove ge from the normal grid is swallowed, so the element is still
        /// shown expanded.
        /// </summary>
        public void ExpandGridElement(IGridElement ge)
        {
            if (ExpandedGroupViewGrid == null)
            {
                ExpandedGroupViewGrid = new GridView(1, 1);
                ExpandedGroupViewGrid.Resolver = new OrderedGridResolver(ExpandedGroupViewGrid);
            }
            try
            {
                this.GroupViewGrid.RemoveGridElement(ge);
            }
            catch (Exception)
            {
            }
            ExpandedGroupViewGrid.AddGridElement(ge);
            ExpandedGroupViewGrid.Resolver.SolveClean();
            // Only sensor views get their expanded flag set here; a header sets its own in
            // ToggleExpansion.
            if (ge is SensorViewControl) (ge as SensorViewControl).IsExpanded = true;
            this.IsViewExpanded = true;
        }

        /// <summary>
        /// Reverses ExpandGridElement and needs the expanded grid to exist, so it must follow at
        /// least one ExpandGridElement call.
        /// </summary>
        public void CollapseGridElement(IGridElement ge)
        {
            ExpandedGroupViewGrid.RemoveGridElement(ge);
            if (ge is SensorViewControl) (ge as SensorViewControl).IsExpanded = false;
            GroupViewGrid.AddGridElement(ge);
            GroupViewGrid.Rows = this.rows;
            GroupViewGrid.Columns = this.columns;
            // A returning header is pinned to cell (0,0) with size 1x1, so it keeps the first cell
            // ahead of the sensors.
            if (ge is HeaderViewControl)
            {
                GroupViewGrid.Resolver.SolveFor(ge, 0, 0, 1, 1);
            }
            GroupViewGrid.Resolver.SolveClean();
            this.IsViewExpanded = false;
        }

        public ISensorGroup ParentGroup { get; set; }

        /// <summary>
        /// Setting X or Y raises GridElementPositionChangedEvent with null arguments, so listeners
        /// get only the sender.
        /// </summary>
        public int X
        {
            get
            {
                return x;
            }
            set
            {
                x = value;
                if (GridElementPositionChangedEvent != null)
                {
                    GridElementPositionChangedEvent(this, null);
                }
            }
        }

        public int Y
        {
            get
            {
                return y;
            }
            set
            {
                y = value;
                if (GridElementPositionChangedEvent != null)
                {
                    GridElementPositionChangedEvent(this, null);
                }
            }
        }

        public int Rows
        {
            get { return rows; }
            // Pushes the new size to GroupViewGrid, which must already exist; the first read of
            // CurrentGroupViewGrid builds it.
            set
            {
                rows = value;
                GroupViewGrid.Rows = rows;
                RaisePropertyChanged("SensorVisible");
                RaisePropertyChanged("SensorVisibleBackground");
            }
        }

        public int Columns
        {
            get { return columns; }
            set
            {
                columns = value;
                GroupViewGrid.Columns = columns;
                RaisePropertyChanged("SensorVisible");
                RaisePropertyChanged("SensorVisibleBackground");
            }
        }

        public Brush Colour
        {
            get
            {
                return this.colour;
            }
            set
            {
                // The brush is copied to every member sensor. The header reads Colour from this
                // group, so it is only told to refresh.
                this.colour = value;
                foreach(SensorViewControl svc in SensorViewControls)
                {
                    svc.Colour = value;
                }
                if (HeaderView != null) HeaderView.RaisePropertyChanged("Colour");
                RaisePropertyChanged("Colour");
            }
        }
        public int SensorTotal
        {
            get
            {
                return SensorViewControls.Count;
            }
        }

        /// <summary>
        /// Red flags that some sensors cannot be shown because the grid has too few cells.
        /// </summary>
        public Brush SensorVisibleBackground
        {
            get
            {
                if (SensorVisible < SensorTotal) return Brushes.Red;
                return Brushes.Transparent;
            }
        }

        /// <summary>
        /// One cell belongs to the header, so a Rows x Columns grid shows at most Rows*Columns - 1
        /// sensors, capped at SensorTotal. For 2 rows and 3 columns, 5 cells remain: with 3 sensors
        /// this is 3, and with 8 sensors it is 5 and the background turns red. While expanded, only
        /// the single expanded element counts, so it is 1.
        /// </summary>
        public int SensorVisible 
        {
            get
            {
                if (IsViewExpanded) return 1;
                int vis = (Rows * Columns) - 1;
                if (vis > SensorTotal) return SensorTotal;
                else return vis;
            }
        
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propName)
        {
            if (this.PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// The name is stored on the header; reading or writing it creates the header if needed.
        /// </summary>
        public string GroupName
        {
            get
            {
                return HeaderView.GroupName;
            }
            set
            {
                HeaderView.GroupName = value;
            }
        }

        public GroupViewControl()
        {        
            // Binding against itself lets the XAML read these properties directly. The main window
            // must be a MainWindow, because the cast result is dereferenced.
            this.DataContext = this;
            (Application.Current.MainWindow as MainWindow).EditModeChanged += GroupViewControl_EditModeChanged;
            InitializeComponent();
        }

        /// <summary>
        /// Read live from the main window; EditModeChanged only prompts bindings to read it again.
        /// </summary>
        public bool EditMode
        {
            get
            {
                return (Application.Current.MainWindow as MainWindow).EditMode;
            }
        }

        private void GroupViewControl_EditModeChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged("EditMode");
        }

        public GridView ParentGridView { get; set; }
        private void HeaderView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            
        }

        public event EventHandler GridElementSizeChangedEvent;
        public event EventHandler GridElementPositionChangedEvent;

        private void SensorViewControls_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removed sensors lose both subscriptions and then leave the grid.
            if (e.OldItems != null)
            {
                foreach (SensorViewControl svc in e.OldItems)
                {
                    if (svc.DataPoints != null) svc.DataPoints.CollectionChanged -= dataPointAdded;
                    svc.PropertyChanged -= Svc_PropertyChanged;
                    
                    // An expanded view is collapsed first, returning the expanded element so the
                    // removal below runs on the normal grid. A failed collapse is only written to
                    // the console.
                    if (this.IsViewExpanded)
                    {
                        try
                        {
                            this.CollapseGridElement(this.ExpandedGroupViewGrid.Children[0] as IGridElement);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                        }
                    }

                    this.CurrentGroupViewGrid.RemoveGridElement(svc);
                    // Once the last sensor is gone, the group takes itself out of its parent grid,
                    // so ParentGridView must be set by then.
                    if (SensorViewControls.Count == 0)
                    {
                        ParentGridView.RemoveGridElement(this);
                    }
                }
            }
            if (e.NewItems != null)
            {
                
                foreach (SensorViewControl svc in e.NewItems)
                {
                    // Each new sensor takes the group colour and goes into the normal grid even
                    // while the view is expanded; the grid is resolved and refreshed after each
                    // sensor.
                    if (svc.DataPoints != null) svc.DataPoints.CollectionChanged += dataPointAdded;
                    
                    svc.PropertyChanged += Svc_PropertyChanged;
                    svc.Colour = Colour;
                    GroupViewGrid.AddGridElement(svc);
                    GroupViewGrid.Resolver.SolveClean();
                    GroupViewGrid.UpdateAllGridElements();
                }
            }

            // Layout is settled on whichever grid is showing before the counts are published
            // again.
            CurrentGroupViewGrid.Resolver.SolveClean();
            // A sensor that leaves or joins may carry the group's highest alarm.
            Svc_PropertyChanged(this, new PropertyChangedEventArgs("HighestAlarmPriority"));
            
            RaisePropertyChanged("SensorVisible");
            RaisePropertyChanged("SensorTotal");
            RaisePropertyChanged("SensorVisibleBackground");
            RaisePropertyChanged("CurrentGroupViewGrid");
        }

        /// <summary>
        /// Recomputes the group maximum over all members on each HighestAlarmPriority change.
        /// Member priorities 2, 5 and 3 give 5, and an empty group gives -1.
        /// </summary>
        void Svc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HighestAlarmPriority")
            {
                int hap = -1;
                foreach (SensorViewControl svc in SensorViewControls)
                {
                    if (svc.HighestAlarmPriority > hap) hap = svc.HighestAlarmPriority;
                }
                HighestAlarmPriority = hap;
            }
        }

        public int HighestAlarmPriority 
        {
            get
            {
                return this.highestAlarmPriority;
            }
            set
            {
                // Notification fires only on an actual change, so a recompute that yields the same
                // maximum stays silent.
                if (this.highestAlarmPriority != value)
                {
                    this.highestAlarmPriority = value;
                    this.RaisePropertyChanged("HighestAlarmPriority");
                }
            }
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
        }

        /// <summary>
        /// In edit mode, a press starts a drag that carries this group with the Resize action and
        /// the press point within the group. DragDrop.DoDragDrop returns only when the drag ends,
        /// so the base handler runs afterwards.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (ParentGridView.ParentGridViewManager.EditMode)
            {
                DragDrop.DoDragDrop(this, new GridElementDataObject(this, GridElementAction.Resize, e.GetPosition(this)), DragDropEffects.Move);
            }

            base.OnMouseDown(e);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            // Data is null when the drop carries no GridElementDataObject, and the drop is then
            // left unhandled here.
            IGridElement ge = (e.Data.GetData(typeof(GridElementDataObject)) as GridElementDataObject)?.Data;
            if(ge is SensorViewControl)
            {
                SensorViewControl svc = ge as SensorViewControl;

                // A sensor from another group moves into this one. A sensor dropped from inside
                // this group is still marked handled, so that drop changes nothing.
                if (svc.ParentGroup != this)
                {
                    SensorGroupManager.MoveSensorView(svc, this);

                }

                e.Handled = true;
            }

            
            base.OnDrop(e);
        }

        /// <summary>
        /// Runs on a change to any member sensor's DataPoints and appends one group point. The
        /// value is the mean of the attached sensors' current temperatures: readings of 20, 22 and
        /// 24 give 22. While no sensor is attached, no point is added.
        /// </summary>
        private void dataPointAdded(object sender, NotifyCollectionChangedEventArgs e)
        {
            double total = 0;
            int attachedCount = 0;
            foreach (SensorViewControl svc in SensorViewControls)
            {
                // Only attached sensors count, so a detached sensor's reading does not affect the
                // mean.
                if (svc.Sensor.IsAttached)
                {
                    total += svc.CurrentTemperature;
                    attachedCount += 1;
                }
            }
            if (attachedCount == 0) return;

            // X is the day value from DateTimeToDaysConverter.DateTimeToDays(), and Y is the mean.
            Point nextPoint = new Point(DateTimeToDaysConverter.DateTimeToDays(), total / attachedCount);


            // Min and max start at the infinities, so the first point sets both; later points can
            // only widen the range.
            if (nextPoint.Y > HeaderView.MaxTemperature)
            {
                HeaderView.MaxTemperature = nextPoint.Y;
                HeaderView.RaisePropertyChanged("MaxTemperature");
            }

            if (nextPoint.Y < HeaderView.MinTemperature)
            {
                HeaderView.MinTemperature = nextPoint.Y;
                HeaderView.RaisePropertyChanged("MinTemperature");
            }

            HeaderView.DataPoints.Add(nextPoint);

            // The header's CurrentTemperature reads the last point, so bindings read it again
            // after the add.
            this.HeaderView.RaisePropertyChanged("CurrentTemperature");
        }
    }
}
