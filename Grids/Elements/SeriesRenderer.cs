/*
 * Turns one temperature series into a line graph image. New points from the series' DataPoints are
 * buffered in RenderSet; ProcessSet collapses that buffer into a minimum and a maximum point at a
 * given time and appends them to RenderPoints, while ProcessAllPoints rebuilds RenderPoints from
 * the whole series over a window in buckets of fixed width. SetTimeWindow turns the RenderPoints
 * inside a time range into line geometry and records their Y extremes. GetImage renders that
 * geometry to a bitmap, caches it and widens it to the left or right as later calls ask for a
 * larger time range.
 */
using Pelbemex.GarleDor.Hardware.Sensors;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Pelbemex.GarleDor.Grids.Elements
{
    [DataContract(Namespace = "http://www.pelbemex.co.uk")]
    public class SeriesRenderer
    {
        /// <summary>
        /// Reduced min/max pairs, two per processed bucket. ProcessSet appends and SetTimeWindow
        /// reads under a lock on this collection.
        /// </summary>
        private ObservableCollection<Point> renderPoints;
        public ObservableCollection<Point> RenderPoints
        {
            get
            {
                if (renderPoints == null)
                {
                    renderPoints = new ObservableCollection<Point>();
                }
                return renderPoints;
            }
        }

        public List<System.Windows.Media.Brush> GraphBrushes
        {
            get
            {
                return GraphViewControl.colours;
            }
        }

        private ITemperatureSeries temperatureSeries;
        /// <summary>
        /// The getter throws while no series is set. The setter moves the change handler from the
        /// old series to the new one, so the value must not be null.
        /// </summary>
        [DataMember]
         public ITemperatureSeries TemperatureSeries
        {
            get 
            {
                if (temperatureSeries == null)
                    throw new NullReferenceException();

                return temperatureSeries;
            }
            set
            {
                if(temperatureSeries != null)
                    temperatureSeries.DataPoints.CollectionChanged -= DataPoints_CollectionChanged;
                temperatureSeries = value;
                temperatureSeries.DataPoints.CollectionChanged += DataPoints_CollectionChanged;
            }
        }

        public System.Windows.Media.Brush BrushColour
        {
            get
            {
                return GraphBrushes[BrushColourIdx];
            }
        }

        /// <summary>
        /// Only the palette index is serialized; BrushColour looks it up in
        /// GraphViewControl.colours on each read, so it must stay within that list's range.
        /// </summary>
        [DataMember]
        public int BrushColourIdx { get; set; }

        /// <summary>
        /// True until GetImage has drawn a first full bitmap; after that, calls only extend the
        /// cache.
        /// </summary>
        private bool first = true;

        private double resX = 10;
        private double resY = 10;

        /// <summary>
        /// The DataContractSerializer runs no initializers, so a loaded renderer is given the
        /// values above here.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            this.first = true;
            this.resX = 10;
            this.resY = 10;
        }

        /// <summary>  
        /// Constructor
        /// </summary>
        public SeriesRenderer(ITemperatureSeries ts)
        {
            TemperatureSeries = ts;
            ts.DataPoints.CollectionChanged += DataPoints_CollectionChanged;
        }

        /// <summary>
        /// Only added points are buffered; removals and resets leave RenderSet unchanged. This lock
        /// pairs with the one in ProcessSet so buffering and draining don't interleave.
        /// </summary>
        private void DataPoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Point p in e.NewItems)
                {
                    lock (RenderSet)
                    {
                        RenderSet.Add(p);
                    }
                }
            }
        }


        private List<Point> renderSet;
        public List<Point> RenderSet
        {
            get
            {
                if (renderSet == null)
                {
                    renderSet = new List<Point>();
                }

                return renderSet;
            }
        }

        /// <summary>
        /// Needs at least one buffered point. For buffered Y values 21.5, 22.0 and 21.8 at time 3
        /// it appends (3, 21.5) then (3, 22.0) and empties the buffer, so SetTimeWindow later draws
        /// each bucket as a vertical stroke over its range.
        /// </summary>
        public void ProcessSet(double time)
        {
            if (RenderSet.Count() == 0)
                return;

            double min = Double.PositiveInfinity;
            double max = Double.NegativeInfinity;
            double avg = 0;

            lock (RenderSet)
            {
                foreach (Point p in RenderSet)
                {
                    if (p.Y > max)
                        max = p.Y;
                    if (p.Y < min)
                        min = p.Y;
                    avg += p.Y;
                }
                avg = avg / RenderSet.Count();

                RenderSet.Clear();
            }

            lock (RenderPoints)
            {
                RenderPoints.Add(new Point(time, min));
                RenderPoints.Add(new Point(time, max));
            }

        }

        /// <summary>
        /// Discards earlier results and rebuilds from the full series. Buckets end at Left + delta,
        /// Left + 2·delta and so on; the break relies on DataPoints being ordered by X.
        /// </summary>
        public void ProcessAllPoints(Rect timeWindow, double delta)
        {
            RenderPoints.Clear();
            RenderSet.Clear();

            double curTime = timeWindow.Left + delta;

            lock (TemperatureSeries.DataPoints)
            {
                foreach (Point p in TemperatureSeries.DataPoints)
                {
                    if (p.X < timeWindow.Left)
                        continue;
                    if (p.X > timeWindow.Right)
                        break;

                    // A point past the current bucket's end flushes that bucket, and empty buckets
                    // after it produce nothing. With Left 0 and delta 1, points at 0.2 and 0.7 are
                    // buffered; a point at 1.5 flushes them as the bucket ending at 1, moves
                    // curTime to 2 and is then buffered.
                    while (p.X > curTime)
                    {
                        ProcessSet(curTime);
                        curTime += delta;
                    }

                    // A point exactly on a bucket boundary is neither flushed nor buffered. Points
                    // of the last, unfinished bucket stay in RenderSet until a later ProcessSet.
                    if (p.X < curTime)
                        RenderSet.Add(p);

                }
            }
        }

        public double PeriodMaxY { get; set; }
        public double PeriodMinY { get; set; }
        public PathGeometry PeriodGeometry { get; set; }

        /// <summary>
        /// The geometry and extremes are reset first, so with no points in range the geometry is
        /// empty and PeriodMaxY and PeriodMinY stay at negative and positive infinity. Points
        /// exactly at timeStart or timeEnd are excluded.
        /// </summary>
        public void SetTimeWindow(double timeStart, double timeEnd)
        {
            PeriodGeometry = new PathGeometry();
            PeriodMaxY = Double.NegativeInfinity;
            PeriodMinY = Double.PositiveInfinity;

            if (RenderPoints.Count == 0)
                return;

            Point last = new Point();
            bool first = true;
            lock (RenderPoints)
            {
                foreach (Point p in RenderPoints)
                {
                    if (p.X > timeStart && p.X < timeEnd)
                    {
                        if (p.Y > PeriodMaxY)
                            PeriodMaxY = p.Y;
                        if (p.Y < PeriodMinY)
                            PeriodMinY = p.Y;

                        // This local first shadows the field. The first point in range gets a line
                        // from 0.1 above itself, so even a single point leaves a visible mark.
                        if (first)
                        {
                            first = false;
                            last = new Point(p.X, p.Y+0.1);
                        }
                        LineGeometry line = new LineGeometry(last, p);
                        PeriodGeometry.AddGeometry(line);
                        last = p;
                    }
                }
            }
        }

        private ImageSource cachedGraph;
        private Rect cacheBounds;

        /// <summary>
        /// The cached bitmap grows but never shrinks: a range inside cacheBounds redraws nothing,
        /// and a wider one draws only the newly exposed span beside the old image.
        /// </summary>
        public ImageSource GetImage(double timeStart, double timeEnd)
        {
            DrawingVisual visual = new DrawingVisual();
            DrawingContext context;

            if (first)
            {
                
                context = visual.RenderOpen();

                SetTimeWindow(timeStart, timeEnd);

                Point p1 = new Point(timeStart , PeriodMinY);
                Point p2 = new Point(timeEnd , PeriodMaxY);
                // Rect orders its corners, so Top is the lowest Y and Bottom the highest.
                // Translating by -Left and -Bottom puts (timeStart, highest Y) at the origin, and
                // the negative Y scale draws larger values higher; with a minimum of 20 and a
                // maximum of 25 the trace is 50 pixels tall.
                Rect newRect = new Rect(p1, p2);

                TransformGroup tr = new TransformGroup();
                tr.Children.Add(new TranslateTransform(-newRect.Left, -newRect.Bottom));
                // X values appear to be days, scaled by 86400 to seconds and then by resX; Y is
                // scaled by -resY, so the highest value (Bottom, moved to 0) is drawn at the top.
                tr.Children.Add(new ScaleTransform((86400 * resX), -resY));

                PathGeometry transFormed = PeriodGeometry;
                transFormed.Transform = tr;

                PathGeometry newTransform = new PathGeometry();
                newTransform.AddGeometry(transFormed);

                context.DrawGeometry(null, new System.Windows.Media.Pen(BrushColour, 2.0), newTransform);
                context.Close();

                // The bitmap size comes from the drawn content, pen width included, and falls back
                // to 1 by 1 when either side comes out zero or negative.
                int width = (int)visual.ContentBounds.Width;
                int height = (int)visual.ContentBounds.Height;
                if (width <= 0 || height <= 0)
                {
                    width = 1;
                    height = 1;
                }
                RenderTargetBitmap bmp = new RenderTargetBitmap(
                    width, height,
                    96, 96, // resolution. 96 dpi is fine for on-screen diagram
                    PixelFormats.Default);
                bmp.Render(visual);

                cachedGraph = bmp;
                cacheBounds = newRect;
                first = false;
                return cachedGraph;
            }


            // Widening to the left traces only the span from timeStart up to the cached left edge,
            // and the Y range is the union of its extremes with the cached ones.
            if (timeStart < cacheBounds.Left)
            {
                context = visual.RenderOpen();

                SetTimeWindow(timeStart, cacheBounds.Left);

                Point p1 = new Point(timeStart, Math.Min(PeriodMinY, cacheBounds.Top));
                Point p2 = new Point(cacheBounds.Right, Math.Max(PeriodMaxY, cacheBounds.Bottom));
                Rect newRect = new Rect(p1, p2);

                TransformGroup tr2 = new TransformGroup();
                tr2.Children.Add(new TranslateTransform(-newRect.Left, -newRect.Bottom));
                tr2.Children.Add(new ScaleTransform((86400 * resX), -resY));

                // Maps the cached image's left, highest-Y corner into the new frame, where the old
                // bitmap's top-left pixel belongs; the old image is drawn at its own pixel size,
                // so alignment depends on resX and resY being unchanged.
                Point thisDrawStart = tr2.Transform(cacheBounds.BottomLeft);

                if (cachedGraph != null)
                {
                    context.DrawImage(cachedGraph, new Rect(thisDrawStart, new Size(cachedGraph.Width, cachedGraph.Height)));
                }

                PathGeometry transFormed = PeriodGeometry;
                transFormed.Transform = tr2;

                PathGeometry newTransform = new PathGeometry();
                newTransform.AddGeometry(transFormed);
                context.DrawGeometry(null, new Pen(BrushColour, 2.0), newTransform);
                context.Close();

                int width = (int)visual.ContentBounds.Width;
                int height = (int)visual.ContentBounds.Height;
                if (width <= 0 || height <= 0)
                {
                    width = 1;
                    height = 1;
                }

                RenderTargetBitmap bmp = new RenderTargetBitmap(
                    width, height,
                    96, 96, // resolution. 96 dpi is fine for on-screen diagram
                    PixelFormats.Default);
                bmp.Render(visual);

                cachedGraph = bmp;
                cacheBounds = newRect;
            }

            // Tested against cacheBounds as the left case may have updated it, so one call can
            // widen both sides.
            if (timeEnd > cacheBounds.Right)
            {

                context = visual.RenderOpen();
                SetTimeWindow(cacheBounds.Right, timeEnd);

                Point p1, p2;
                // cacheBounds can have NaN vertical edges, for example when the first window held
                // no points, so its extremes stayed infinite and Rect's Bottom became infinity
                // minus infinity. The new rectangle then spans the whole requested time at Y 0.
                if (Double.IsNaN(cacheBounds.Bottom) || Double.IsNaN(cacheBounds.Top))
                {
                    p1 = new Point(timeStart, 0);
                    p2 = new Point(timeEnd, 0);
                }
                else
                {
                    p1 = new Point(cacheBounds.Right, Math.Min(PeriodMinY, cacheBounds.Top));
                    p2 = new Point(timeEnd, Math.Max(PeriodMaxY, cacheBounds.Bottom));
                }

                Rect newRect = new Rect(p1,p2);

                TransformGroup tr = new TransformGroup();
                tr.Children.Add(new TranslateTransform(-newRect.Left, -newRect.Bottom));
                tr.Children.Add(new ScaleTransform((86400 * resX), -resY));

                Point thisDrawStart = tr.Transform(cacheBounds.BottomLeft);

                if (cachedGraph != null)
                {
                    context.DrawImage(cachedGraph, new Rect(thisDrawStart, new Size(cachedGraph.Width, cachedGraph.Height)));
                }

                PathGeometry transFormed = PeriodGeometry;
                transFormed.Transform = tr;

                PathGeometry newTransform = new PathGeometry();
                newTransform.AddGeometry(transFormed);

                context.DrawGeometry(null, new System.Windows.Media.Pen(BrushColour, 2.0), newTransform);
                context.Close();

                int width = (int)visual.ContentBounds.Width;
                int height = (int)visual.ContentBounds.Height;
                if (width <= 0 || height <= 0)
                {
                    width = 1;
                    height = 1;
                }

                RenderTargetBitmap bmp = new RenderTargetBitmap(
                    width, height,
                    96, 96, // resolution. 96 dpi is fine for on-screen diagram
                    PixelFormats.Default);
                bmp.Render(visual);

                cachedGraph = bmp;
                cacheBounds = newRect;
            }

            return cachedGraph;
        }
    }
}
