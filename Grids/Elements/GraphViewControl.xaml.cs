/*
 * Draws a scrolling line graph of temperature series inside a grid cell. The user adds series by
 * dropping sensors or groups on it, scrolls back in time by dragging across it, and moves or
 * resizes it in edit mode. Time on the x axis is in days from DateTimeToDaysConverter. Each redraw
 * first runs CalculateGraphBounds to fix the visible period and y range from the renderers, then
 * GenerateGraphs builds one transform mapping those graph units into the plot's pixel rectangle. A
 * one-shot System.Timers.Timer, re-armed after each tick, feeds the current time to every
 * SeriesRenderer on the UI dispatcher and invalidates the control so OnRender draws the
 * background, gridlines, labels, traces and legend. graphPixels, graphUnits and groupTransform are
 * shared state, so bounds must be computed before renderers are processed or drawn.
 */
using Pelbemex.GarleDor.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Pelbemex.GarleDor.Utility.Converters;
using System.Timers;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Pelbemex.GarleDor.Grids.Elements
{
    [DataContract(Namespace = "http://schemas.thermoview.example", IsReference = true)]
    public partial class GraphViewControl : UserControl, IGridElement, INotifyPropertyChanged
    {
        private GridView parentGridView;
        private int x;
        private int y;
        private ICommand seriesRemovalCommand;
        private Point start;
        private WriteableBitmap GraphImage { get; set; }

        public event EventHandler GridElementSizeChangedEvent;
        public event EventHandler GridElementPositionChangedEvent;

        public GridView ParentGridView { get => parentGridView; set => parentGridView = value; }
        [DataMember]
        public int X
        {
            get => x;
            // The event fires on every assignment, including one that keeps the same value, and
            // passes null event args.
            set
            {
                x = value;
                GridElementPositionChangedEvent?.Invoke(this, null);
            }
        }
        [DataMember]
        public int Y { get => y;
            set
            {
                y = value;
                GridElementPositionChangedEvent?.Invoke(this, null);
            }
        }
        /// <summary>
        /// Rows and Columns default to 2 and, unlike X and Y, raise no event when set.
        /// </summary>
        [DataMember]
        public int Rows { get => rows; set => rows = value; }
        [DataMember]
        public int Columns { get => columns; set => columns = value; }
        [DataMember]
        public Brush Colour { get => colour; set { colour = value; RaisePropertyChanged("Colour"); } }
        /// <summary>
        /// Not a data member, so the series on show are not part of the serialized state; only the
        /// six members marked DataMember are.
        /// </summary>
        public ObservableCollection<SeriesRenderer> SeriesRenderers { get; set; } = new ObservableCollection<SeriesRenderer>();

        private int rows = 2;
        private int columns = 2;
        private Brush colour = Brushes.DarkSlateGray;
        /// <summary>
        /// Sets how many plot pixels of time pass per timer tick and per renderer sample step; with
        /// the default 2, ResetTimer and ProcessAllPoints both work in steps worth 2 px of the time
        /// window.
        /// </summary>
        public double pixelMultiplier { get; set; } = 2;

        /// <summary>
        /// The end of the visible period, in days, while IsScrolling is true; it starts at
        /// construction time and is reset to now when a scroll drag begins.
        /// </summary>
        private double offsetTime = DateTimeToDaysConverter.DateTimeToDays();
        /// <summary>
        /// Width of the visible period in days, as ResetTimer's conversion to milliseconds shows;
        /// 0.00069444 × 86,400 s is just under 60 s.
        /// </summary>
        private double timeWindow = 0.00069444;
        private double maxY = 5;
        private bool isExpanded = true;

        public Pen GridlinePen { get; set; } = new Pen(Brushes.Gray, 1);
        public Brush TextColour { get; set; } = Brushes.White;
        public string XAxisTitle { get; set; } = "Time";
        public string YAxisTitle { get; set; } = "Temperature";
        public static List<Brush> colours = new List<Brush> { Brushes.Red, Brushes.Orange, Brushes.Yellow, Brushes.Green, Brushes.Blue, Brushes.Indigo, Brushes.Violet };
        public static List<Brush> darkColours = new List<Brush> { Brushes.DarkRed, Brushes.DarkOrange, Brushes.DarkGoldenrod, Brushes.DarkGreen, Brushes.DarkBlue, Brushes.DarkTurquoise, Brushes.DarkViolet };

        /// <summary>
        /// Reserves 50 px left of the plot for y labels and, through origin.Y in
        /// CalculateGraphBounds, 35 px below it for time labels; collapsedOrigin drops both
        /// margins.
        /// </summary>
        public static Point expandedOrigin = new Point(50, 35);
        public static Point collapsedOrigin = new Point(0, 0);

        /// <summary>
        /// Switched between the two static origins at the start of OnRender, so code running before
        /// the next render still lays out with the previous one.
        /// </summary>
        private Point origin = expandedOrigin;
        private double border = 5;

        Stopwatch sw = new Stopwatch();

        /// <summary>
        /// Carries what OnRender needs to draw one trace and its legend entry, with the geometry
        /// already holding groupTransform.
        /// </summary>
        public class SeriesRendererPacket
        {
            public Brush SeriesColour { get; set; }
            public string SeriesName { get; set; }
            public PathGeometry SeriesGeometry { get; set; }
            public SeriesRendererPacket(string name, Brush colour, PathGeometry pg)
            {
                SeriesName = name;
                SeriesColour = colour;
                SeriesGeometry = pg;
            }
        }



        public GraphViewControl()
        {
            // Clipping keeps traces and labels that the transform places outside the control from
            // being drawn there.
            ClipToBounds = true;
            SizeChanged += GraphViewControl_SizeChanged;
            ((Application.Current.MainWindow as MainWindow)).EditModeChanged += GraphViewControl_EditModeChanged;
            // Binding paths resolve against this control's own properties, such as IsExpanded,
            // EditMode and the commands.
            DataContext = this;
            InitializeComponent();

        }

        /// <summary>
        /// Created on first read and cached; GoToEndCommand and DeleteCommand, by contrast, build a
        /// new command on each read.
        /// </summary>
        public ICommand SeriesRemovalCommand { get
            {
                if (seriesRemovalCommand == null)
                {
                    seriesRemovalCommand = new UserAccessRelayCommand(OpenSeriesRemovalDialog);
                }
                return seriesRemovalCommand;
            } }

        public void OpenSeriesRemovalDialog()
        {
            // The dialog gets a new list copied from SeriesRenderers, as plain objects, plus this
            // control, so later additions to SeriesRenderers don't change the list it was given.
            SeriesRemovalDialog srd = new SeriesRemovalDialog("Series Options", SeriesRenderers.ToList().Cast<object>().ToList(), this);
            (Application.Current.MainWindow as MainWindow).ShowDimDialog(srd);
        }

        private void GraphViewControl_EditModeChanged(object sender, EventArgs e)
        {
            // EditMode has no backing field and reads the main window each time, so this
            // notification is what makes bindings re-read it.
            RaisePropertyChanged("EditMode");
        }

        private void GraphViewControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A size change alters graphPixels and so the per-pixel time step, so renderers are
            // reprocessed and the timer interval, which depends on ActualWidth, is recomputed.
            RedrawSeries();
            ResetTimer();
        }

        private void RedrawSeries()
        {
            CalculateGraphBounds();

            foreach (SeriesRenderer sr in SeriesRenderers)
            {
                // The second argument is the time in days covered by pixelMultiplier pixels; a 60
                // s window on a 340 px plot with multiplier 2 gives 60 × 2 / 340 ≈ 0.35 s per
                // step.
                sr.ProcessAllPoints(graphUnits, TimeWindow * pixelMultiplier / graphPixels.Width);
            }
        }

        bool isScrolling;
        System.Timers.Timer timer;
        private ICommand expandCommand;
        private double minY;
        private double prevMinY;
        private double prevMaxY;
        private List<SeriesRendererPacket> seriesRendererPacketList;
        private Rect graphPixels;
        private Rect graphUnits;
        private TransformGroup groupTransform = new TransformGroup();

        private void T_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread, so the renderers, which the UI thread adds and
            // redraws, and the invalidation are handled on the UI dispatcher.
            Application.Current.Dispatcher.Invoke(() =>
            {
                foreach (SeriesRenderer sr in SeriesRenderers)
                {
                    sr.ProcessSet(DateTimeToDaysConverter.DateTimeToDays());
                }
            });
            // The timer is one-shot, so re-arming it here, after the samples are taken, keeps a
            // single pending tick; this call runs on the timer thread, outside the dispatcher.
            ResetTimer();
            Application.Current.Dispatcher.Invoke(InvalidateVisual);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Horizontal gap in px after each legend entry.
        /// </summary>
        private int keyOffset = 10;

        /// <summary>
        /// Index the next added series takes in colours; AddSeries keeps it below colours.Count.
        /// </summary>
        public int CurColour { get; set; }

        protected override void OnDrop(DragEventArgs e)
        {
            e.Handled = true;
            GridElementDataObject gedo = e.Data.GetData(typeof(GridElementDataObject)) as GridElementDataObject;
            offset = 0;
            // Only data objects wrapping a temperature series or a group are acted on; anything
            // else, including this control's own scroll drag, falls through to UpdateGraph.
            if (gedo?.Data is ITemperatureSeries|| gedo?.Data is GroupViewControl )
            {
                if (gedo.Data is GroupViewControl)
                {
                    GroupViewControl groupView = gedo.Data as GroupViewControl;
                    if (groupView.IsViewExpanded)
                    {
                        // An expanded group adds only the first child of its expanded grid, cast
                        // to ITemperatureSeries.
                        AddSeries(groupView.ExpandedGroupViewGrid.Children[0] as ITemperatureSeries);
                    }
                    else
                    {

                        // The option values drive the switch below: 2 adds the group's header
                        // series, 1 adds each sensor of the group, and 0 or any other value adds
                        // nothing.
                        CustomDialog2 cd = new CustomDialog2("Which series do you wish to add?", new List<CustomDialog2.ButtonOption>
                        {
                            new CustomDialog2.ButtonOption("Group Average", 2),
                            new CustomDialog2.ButtonOption("All Sensors", 1),
                            new CustomDialog2.ButtonOption("Cancel", 0)
                        });

                        bool? result = (Application.Current.MainWindow as MainWindow).ShowDimDialog(cd);
                        if (result == true)
                        {
                            switch (cd.OptionResult)
                            {
                                case 0:
                                    break;
                                case 2:
                                    AddSeries(groupView.HeaderView);
                                    break;
                                case 1:
                                    foreach (SensorViewControl v in groupView.SensorViewControls)
                                    {
                                        AddSeries(v);
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    AddSeries(gedo.Data as ITemperatureSeries);
                }
            }
            // UpdateGraph runs for every drop, whatever was dropped, so a finished scroll drag
            // also redraws and re-arms the timer.
            UpdateGraph();
            base.OnDrop(e);
        }

        public void AddSeries(ITemperatureSeries ts)
        {
            // Series are compared by reference, so dropping the same series twice leaves one
            // renderer.
            foreach (SeriesRenderer seriesRenderer in SeriesRenderers)
            {
                if (seriesRenderer.TemperatureSeries == ts)
                {
                    return;
                }
            }
            SeriesRenderer sr = new SeriesRenderer(ts);
            // Colour indices cycle through the seven entries of colours: with CurColour at 6 the
            // new series gets 6 and CurColour wraps to 0.
            sr.BrushColourIdx = (CurColour++);
            CurColour %= colours.Count;
            SeriesRenderers.Add(sr);
            // Bounds are recomputed first so the new renderer is processed against the current
            // graphUnits and plot width.
            CalculateGraphBounds();
            sr.ProcessAllPoints(graphUnits, TimeWindow * pixelMultiplier / graphPixels.Width);

        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // In edit mode a press on the canvas named resize_grab starts a Resize drag, a press
            // on any other canvas starts nothing, and a press elsewhere starts a Move drag;
            // outside edit mode every press starts a Fill drag, which OnDragOver treats as a
            // scroll.
            if (ParentGridView.ParentGridViewManager.EditMode)
            {
                if(e.OriginalSource is Canvas)
                {
                    if ((e.OriginalSource as Canvas).Name == "resize_grab")
                    {
                        DragDrop.DoDragDrop(this, new GridElementDataObject(this, GridElementAction.Resize, e.GetPosition(this)), DragDropEffects.Link);
                    }
                }
                else
                {
                    DragDrop.DoDragDrop(this, new GridElementDataObject(this, GridElementAction.Move, e.GetPosition(this)), DragDropEffects.Link);
                }
            }
            else
            {
                DragDrop.DoDragDrop(this, new GridElementDataObject(this, GridElementAction.Fill, e.GetPosition(this)), DragDropEffects.Link);
                // The drag has ended, on this control or elsewhere, so the next scroll starts from 0.
                offset = 0;
            }
            base.OnMouseDown(e);
        }
        /// <summary>
        /// X distance, in px, of the previous DragOver from the drag's start point.
        /// </summary>
        double offset;

        protected override void OnDragOver(DragEventArgs e)
        {
            GridElementDataObject gedo = e.Data.GetData(typeof(GridElementDataObject)) as GridElementDataObject;
            // Outside edit mode every drag over the control is marked handled; in edit mode only
            // group drags are, and other drags such as moves and resizes are left unmarked.
            if (!(ParentGridView.ParentGridViewManager.EditMode))
            {
                e.Handled = true;
                Point p = e.GetPosition(this);

                if (gedo?.Data is GraphViewControl)
                {
                    // The first DragOver of a scroll freezes the window's end at the current time,
                    // so later deltas move it from there instead of from live time.
                    if (!IsScrolling)
                    {
                        IsScrolling = true;
                        offsetTime = DateTimeToDaysConverter.DateTimeToDays();
                    }
                    Vector diffPos = Point.Subtract(gedo.Position, p);

                    // diffPos is measured from the drag start, so offset holds the previous value
                    // and only the change since the last DragOver is applied. Dragging right 100
                    // px on a 500 px plot moves the end back by a fifth of the window. OnDrop
                    // and OnMouseDown reset offset to 0 for the next drag.
                    offsetTime += (diffPos.X - offset) / graphPixels.Width * TimeWindow;
                    offset = diffPos.X;
                    Application.Current.Dispatcher.Invoke(InvalidateVisual);
                }
            }
            else if(gedo?.Data is GroupViewControl)
            {
                e.Handled = true;
            }

            
            base.OnDragOver(e);
        }

        public ICommand GoToEndCommand
        {
            get
            {
                return new UserAccessRelayCommand(GoToEnd);
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return new UserAccessRelayCommand(Delete);
            }
        }

        public ICommand ExpandCommand
        { get
            {
                if (expandCommand == null)
                {
                    expandCommand = new UserAccessRelayCommand(ToggleExpansion);
                }
                return expandCommand;
            }
        }

        public bool IsExpanded { get => isExpanded; set
            {
                isExpanded = value;
                RaisePropertyChanged("IsExpanded");
            }
        }

        public void ToggleExpansion()
        {

            // The matching origin is only set in OnRender, so RedrawSeries here still uses the
            // previous layout; OnRender recomputes bounds with the new origin when it next runs.
            if (IsExpanded)
            {
                IsExpanded = false;
            }
            else
            {
                IsExpanded = true;
            }
            RedrawSeries();
        }

        public bool EditMode
        {
            get { return (Application.Current.MainWindow as MainWindow).EditMode; }
        }

        public void GoToEnd()
        {
            // Clearing IsScrolling makes CalculateGraphBounds end the period at the current time
            // again instead of at offsetTime.
            IsScrolling = false;
            UpdateGraph();
        }

        public void Delete()
        {
            ParentGridView.RemoveGridElement(this);
        }

        public bool IsScrolling { get => isScrolling; set
            {
                isScrolling = value;
                RaisePropertyChanged("IsScrolling");

            }
        }
        [DataMember]
        public double TimeWindow
        { get => timeWindow; set
            {
                if (timeWindow != value)
                {
                    timeWindow = value;
                    RaisePropertyChanged("TimeWindow");
                }
                // UpdateGraph runs even when the value is unchanged, so any assignment forces a
                // redraw and a timer reset.
                UpdateGraph();


            }
        }

        private void UpdateGraph()
        {
            RedrawSeries();
            ResetTimer();
            // Dispatcher.Invoke lets UpdateGraph be called from any thread; on the UI thread the
            // invalidation runs directly.
            Application.Current.Dispatcher.Invoke(InvalidateVisual);

        }

        public void ResetTimer()
        {
            if (timer != null)
            {
                timer.Dispose();
            }
            // The window in milliseconds times pixelMultiplier; dividing by ActualWidth gives the
            // time for pixelMultiplier pixels, so a 60 s window, multiplier 2 and a 600 px control
            // tick every 120000 / 600 = 200 ms.
            double positionInMs = TimeWindow * 24 * 60 * 60 * 1000 * pixelMultiplier;

            
            // A zero ActualWidth makes the interval infinite, which the Timer constructor rejects;
            // the catch swallows that, leaving no timer armed until the next reset.
            try
            {
                timer = new System.Timers.Timer(positionInMs / ActualWidth);
                timer.AutoReset = false;
                timer.Elapsed += T_Elapsed;
                timer.Start();
            }
            catch (Exception)
            {

            }
        }

        public void CalculateGraphBounds()
        {
            double endPeriod;
            // While scrolling the window ends at offsetTime; otherwise it ends now, so the graph
            // follows live data.
            if (IsScrolling)
            {
                endPeriod = offsetTime;
            }
            else
            {
                endPeriod = DateTimeToDaysConverter.DateTimeToDays();
            }

            double startPeriod = endPeriod - TimeWindow;

            // With the expanded origin (50, 35) and border 5 on a 400 × 300 control, the plot
            // starts at x 55, y 5 and is 340 × 255 px, leaving 55 px on the left, 5 px on the
            // right, 5 px above and 40 px below.
            double graphWidth = ActualWidth - origin.X - 2 * border;
            double graphHeight = ActualHeight - origin.Y - 2 * border;
            // A control smaller than its margins gets a zero-size plot instead of a negative one.
            if (graphHeight < 0)
            {
                graphHeight = 0;
            }
            if (graphWidth < 0)
            {
                graphWidth = 0;
            }
            graphPixels = new Rect(origin.X + border, border, graphWidth, graphHeight);
            // Starting from −∞ and +∞ lets the first renderer set both limits. With no renderers
            // both stay infinite, the range test below turns them into NaN, and the previous
            // limits are reused, which are 0 and 0 before any series has been shown.
            maxY = double.NegativeInfinity;
            minY = double.PositiveInfinity;

            foreach (SeriesRenderer sr in SeriesRenderers)
            {
                sr.SetTimeWindow(startPeriod, endPeriod);
                double max = sr.PeriodMaxY;
                double min = sr.PeriodMinY;
                if (max > maxY)
                {
                    maxY = max;
                }
                if (min < minY)
                {
                    minY = min;
                }
            }

            // The padding is 5% of maxY's size, not of the range. A max of 40 becomes 42, and a
            // max of -20 becomes -19.
            maxY *= maxY < 0 ? 0.95 : 1.05;

            // A range under 5 units is widened to exactly 5 around its centre: limits 20 and 22.05
            // become 18.525 and 23.525.
            if (maxY - minY < 5)
            {
                double avg = (maxY + minY) / 2;
                minY = avg - 2.5;
                maxY = avg + 2.5;
            }
            if (double.IsNaN(maxY))
            {
                maxY = prevMaxY;
            }
            if (double.IsNaN(minY))
            {
                minY = prevMinY;
            }
            // Kept so that a NaN result on a later call falls back to these limits.
            prevMaxY = maxY;
            prevMinY = minY;
            double yMargin = 0;
            // Rect normalizes its two points, so graphUnits.Top holds minY and Bottom holds maxY;
            // in graph units Top is the low edge, the reverse of screen layout.
            graphUnits = new Rect(new Point(startPeriod, minY - yMargin), new Point(endPeriod, maxY + yMargin));
        }

        public List<SeriesRendererPacket> GenerateGraphs()
        {
            List<SeriesRendererPacket> list = new List<SeriesRendererPacket>();
            
            CalculateGraphBounds();

            // Maps graph units to pixels: shift (startPeriod, maxY) to 0,0, scale x by px per day
            // and y by a negative factor so larger values go up, then move to the plot's corner.
            // With minY 18.5, maxY 23.5 and a 200 px plot at y 5, a value of 21 lands at (21 −
            // 23.5) × −40 + 5 = 105.
            groupTransform = new TransformGroup();
            groupTransform.Children.Add(new TranslateTransform(-graphUnits.Left, -graphUnits.Bottom));
            groupTransform.Children.Add(new ScaleTransform(graphPixels.Width / graphUnits.Width, -graphPixels.Height / graphUnits.Height));
            groupTransform.Children.Add(new TranslateTransform(graphPixels.X, graphPixels.Y));

            foreach (SeriesRenderer sr in SeriesRenderers)
            {
                // Each renderer's geometry gets the same new TransformGroup; the group already
                // attached from the previous call is replaced, not edited.
                sr.PeriodGeometry.Transform = groupTransform;
                list.Add(new SeriesRendererPacket(sr.TemperatureSeries.SeriesName, sr.BrushColour, sr.PeriodGeometry));
            }

            return list;
        }

        private Task<List<SeriesRendererPacket>> GenerateGraphsAsync()
        {
            return Task.Run(() => GenerateGraphs());
        }

        public async void UpdateRenderer()
        {
            seriesRendererPacketList = await GenerateGraphsAsync();
            Application.Current.Dispatcher.Invoke(InvalidateVisual);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            
            
            sw.Start();
            sw.Restart();
            if (IsExpanded)
            {
                origin = expandedOrigin;
            }
            else
            {
                origin = collapsedOrigin;
            }
            
            // The whole control is filled first so everything drawn after sits on the background.
            drawingContext.DrawRectangle(Colour, null, new Rect(RenderSize));
            // Recomputes bounds with the origin just chosen, so graphPixels and groupTransform
            // below match this frame.
            List<SeriesRendererPacket> list = GenerateGraphs();

            FormattedText ft = GetFormattedText("Drag Sensors or Groups here.");
            // The hint is centred across the plot's width; its y is half the plot height, without
            // the plot's top offset added.
            Point p = new Point((graphPixels.Width - ft.Width)/2 + graphPixels.X, graphPixels.Height / 2);
            if (SeriesRenderers.Count == 0)
            {
                drawingContext.DrawText(ft, p);
            }

            drawingContext.DrawRectangle(null, GridlinePen, graphPixels);

            if (SeriesRenderers.Count != 0)
            {
                double second = 1.0d / 60.0d / 60.0d / 24.0d;
                // Aims for about one vertical gridline per 100 px, snapped to 1, 2, 5, 15, 30 or
                // 60 seconds times a power of ten; on a 340 px plot showing 60 s the ideal is 60 /
                // 3.4 ≈ 17.6 s, which snaps to 15 s.
                double incX = GetNearestIncrement(graphPixels.Width / 100, graphUnits.Width, new List<double> { second, second * 2, second * 5, second * 15, second * 30, second * 60 });
                // Aims for about one horizontal gridline per 50 px, over the y span after
                // FloatToStringCelciusConverter.Convert with its flag false.
                double incY = GetNearestIncrement(graphPixels.Height / 50, FloatToStringCelciusConverter.Convert(graphUnits.Height, false), new List<double> { 1, 2, 5 });

                PathGeometry pg = GetGridlines(incX, incY);
                pg.Transform = groupTransform;

                PathGeometry pg2 = new PathGeometry();
                pg2.AddGeometry(pg);
                drawingContext.DrawGeometry(null, GridlinePen, pg2);

                // First multiple of incY above the low edge: with Top 18.5 and incY 1, 18.5 − 0.5
                // + 1 gives 19, and a Top of exactly 18 also starts at 19.
                double top = graphUnits.Top - graphUnits.Top % incY + incY;
                while (top < graphUnits.Bottom)
                {
                    string s = FloatToStringCelciusConverter.Convert(top, true).ToString("0.0");
                    ft = GetFormattedText(s);
                    p = groupTransform.Transform(new Point(graphUnits.Left, top));
                    if (IsExpanded)
                    {
                        p.X -= ft.MinWidth + 3;
                    }
                    else
                    {
                        p.X += 3;
                    }
                    p.Y -= ft.Height / 2;
                    if (p.Y - ft.Height / 2 < graphPixels.Top)
                    {
                        break;
                    }
                    drawingContext.DrawText(ft, p);
                    top += incY;
                }
                ft = GetFormattedText(YAxisTitle + " (" + FloatToStringCelciusConverter.GetCurrentUnits() + ")");
                // Rotating −90° about p makes the text run upward from p, so adding half its width
                // to the middle of the plot's height centres the title vertically, three line
                // heights left of the plot.
                p = new Point(graphPixels.Left - 3 * ft.Height, (graphPixels.Height + ft.MinWidth) / 2 + graphPixels.Top);


                drawingContext.PushTransform(new RotateTransform(-90, p.X, p.Y));
                drawingContext.DrawText(ft, p);
                drawingContext.Pop();

                double left = graphUnits.Left - graphUnits.Left % incX + incX;

                while (left < graphUnits.Right)
                {
                    // left is a count of days from DateTime's zero point; that value has
                    // Unspecified kind, which ToLocalTime treats as UTC.
                    DateTime d = new DateTime().AddDays(left).ToLocalTime();
                    ft = GetFormattedText(d.ToLongTimeString());
                    // graphUnits.Top is the low y edge, so this maps to the plot's bottom; labels
                    // sit 3 px below it, centred on their gridline, and stop before one would pass
                    // the right edge.
                    p = groupTransform.Transform(new Point(left, graphUnits.Top));
                    p.X -= ft.MinWidth / 2;
                    p.Y += 3;
                    if (p.X + ft.MinWidth > graphPixels.Right)
                    {
                        break;
                    }
                    drawingContext.DrawText(ft, p);
                    left += incX;
                }
                ft = GetFormattedText(XAxisTitle);
                p = new Point((graphPixels.Width - ft.MinWidth) / 2 + graphPixels.Left, graphPixels.Bottom + ft.Height);

                drawingContext.DrawText(ft, p);

                // Legend entries start 3 px inside the plot's top-left corner and flow left to
                // right.
                double sx = graphPixels.Left;
                double sy = graphPixels.Top + 3;

                sw.Restart();
                foreach (SeriesRendererPacket s in list)
                {
                    PathGeometry pg3 = new PathGeometry();
                    pg3.AddGeometry(s.SeriesGeometry);

                    drawingContext.DrawGeometry(null, new Pen(s.SeriesColour, 2), pg3);


                    string seriesName = s.SeriesName;
                    if (!IsExpanded)
                    {
                        // Collapsed, names keep at most four characters plus "..", so "Sensor1"
                        // shows as "Sens..".
                        seriesName = seriesName.Substring(0, Math.Min(4, seriesName.Length)) + "..";
                    }
                    ft = GetFormattedText(seriesName);


                    // An entry takes 16 px for its 10 px swatch and gaps, then the text width and
                    // keyOffset; 50 px of text makes 76 px. The check runs before drawing, so an
                    // entry that doesn't fit starts a new row one text height lower.
                    if (sx + 16 + ft.Width + keyOffset > graphPixels.Right) // wrap to next line
                    {
                        sx = graphPixels.Left;
                        sy += ft.Height;
                    }
                    drawingContext.DrawLine(new Pen(s.SeriesColour, 2), new Point(sx + 3, sy + ft.Height / 2), new Point(sx + 13, sy + ft.Height / 2));

                    drawingContext.DrawText(ft, new Point(sx + 16, sy));
                    sx += 16 + ft.Width + keyOffset;
                }


                sw.Restart();



            }
            sw.Stop();

            base.OnRender(drawingContext);

        }


        public FormattedText GetFormattedText(string text)
        {
            // Every label uses 12-unit Tahoma in TextColour and the current culture, so widths
            // measured from this text match what is drawn.
            return new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Tahoma"), 12, TextColour);
        }


        public PathGeometry GetGridlines(double incX, double incY)
        {
            PathGeometry pathGeometry = new PathGeometry();
            // Each loop is guarded because a zero increment would leave i unchanged; lines are
            // built in graph units and mapped to pixels by the transform OnRender assigns.
            if (incY != 0)
            {
                // Horizontal lines run Left to Right at each multiple of incY strictly inside the
                // y range; vertical lines run between the y edges at each multiple of incX.
                for (double i = graphUnits.Top - graphUnits.Top % incY + incY; i < graphUnits.Bottom; i += incY)
                {
                    LineGeometry lg = new LineGeometry(new Point(graphUnits.Left, i), new Point(graphUnits.Right, i));
                    pathGeometry.AddGeometry(lg);

                }
            }
            if (incX != 0)
            {
                for (double i = graphUnits.Left - graphUnits.Left % incX + incX; i < graphUnits.Right; i += incX)
                {
                    LineGeometry lg = new LineGeometry(new Point(i, graphUnits.Bottom), new Point(i, graphUnits.Top));

                    pathGeometry.AddGeometry(lg);
                }
            }
            return pathGeometry;

        }

        public double GetNearestIncrement(double divs, double span, List<double> snaps)
        {
            // Scales the ideal step, span / divs, by powers of ten into the range of snaps, which
            // must be non-empty and ascending, then returns the snap times that power nearest the
            // ideal; ties keep the earlier snap. An ideal of 37 with 1, 2, 5 scales to 3.7 and
            // returns 50.
            double multiplier = 1;
            double idealInc = span / divs;
            // Since 1, 2, 5 spans less than a factor of ten, the scaled value can stay above the
            // last snap: 5.5 is divided once to 0.55, brought back to 5.5 by the second loop, and
            // 5 is picked.
            while ((idealInc * (1.0 / multiplier)) > snaps.Last())
            {
                multiplier *= 10;
            }
            while ((idealInc * (1.0 / multiplier)) < snaps.First())
            {
                multiplier /= 10;
            }
            int index = 0;
            for (int i = 0; i < snaps.Count; i++)
            {
                double val1 = snaps[i] * multiplier;
                double val2 = snaps[index] * multiplier;
                double diff1 = Math.Abs(idealInc - val1);
                double diff2 = Math.Abs(idealInc - val2);
                if (diff1 < diff2)
                {
                    index = i;
                }

            }

            return snaps[index] * multiplier;
        }

        

    }
}
