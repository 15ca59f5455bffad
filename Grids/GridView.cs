/*
 * Turns a WPF Grid into a cell board for IGridElement controls. The Rows and Columns setters
 * rebuild the row and column definitions, and UpdateGridElement copies each element's X, Y and
 * spans into the grid's attached properties. Drag-over pointer positions become cell coordinates
 * that the Resolver solves as a move or a resize. The Resolver's GridLayout holds the element
 * records: RemoveGridElement drops them there, and Rebuild re-adds children from them.
 */
using Pelbemex.GarleDor.Grids.Elements;
using Pelbemex.GarleDor.Grids.Resolvers;
using System;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Pelbemex.GarleDor.Grids
{
    [DataContract(Namespace = "http://schemas.example", IsReference = true)]
    public class GridView : Grid, System.ComponentModel.INotifyPropertyChanged
    {
        public GridViewManager ParentGridViewManager { get; set; }

        /// <summary>
        /// Rebuilds the row definitions from scratch on every set, so a value of zero or less
        /// leaves none. When a Resolver is already attached, the layout is re-solved at once and
        /// the result of SolveClean is discarded.
        /// </summary>
        public int Rows
        {
            get
            {
                return this.rows;
            }
            set
            {
                this.rows = value;
                this.RowDefinitions.Clear();
                for (int c = 0; c < rows; c++)
                {
                    this.RowDefinitions.Add(new RowDefinition());
                }

                if (this.Resolver != null)
                {
                    this.Resolver.SolveClean();
                }
            }
        }
        /// <summary>
        /// Values of zero or less are stored as 1. No solve runs here, so callers that change the
        /// column count, such as GridViewManager.Width, run SolveClean themselves.
        /// </summary>
        public int Columns
        {
            get
            {
                return this.columns;
            }
            set
            {
                if(value <= 0)
                {
                    this.columns = 1;
                }
                else
                {
                    this.columns = value;
                }
                this.ColumnDefinitions.Clear();
                for (int c = 0; c < columns; c++)
                {
                    this.ColumnDefinitions.Add(new ColumnDefinition());
                }
            }
        }
        public GridResolver Resolver { get; set; }

        private int rows = 1;
        private int columns = 1;



        public GridView()
        {

        }
        /// <summary>
        /// Width is the column count and height is the row count. Rows is set before any Resolver
        /// exists, so no solve runs. The main window must be a MainWindow for the edit-mode
        /// subscription.
        /// </summary>
        public GridView(int width, int height)
        {
            this.Rows = height;
            this.Columns = width;

            this.AllowDrop = true;

            this.Background = System.Windows.Media.Brushes.Transparent;

            (System.Windows.Application.Current.MainWindow as MainWindow).EditModeChanged += GridView_EditModeChanged;
        }

        private void GridView_EditModeChanged(object sender, EventArgs e)
        {
            if ((System.Windows.Application.Current.MainWindow as MainWindow).EditMode)
            {
                this.ShowGridLines = true;
            }
            else
            {
                this.ShowGridLines = false;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propName)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Sets the main window's FirstTime flag to false and adds the element unless it is already
        /// a child, then positions it. An element that is already a child is only repositioned.
        /// </summary>
        public void AddGridElement(IGridElement ge)
        {
            (System.Windows.Application.Current.MainWindow as MainWindow).FirstTime = false;
            UIElement e = ge as UIElement;
            if (!this.Children.Contains(e))
            {
                try
                {
                    // WPF throws if the element is still a child of another panel. The error is
                    // written to the console, and the element is neither recorded as belonging
                    // here nor positioned.
                    this.Children.Add(e);
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex);
                    return;
                }
                // This is set only after a successful add, so a failed add leaves the element's
                // parent untouched.
                ge.ParentGridView = this;
            }
            UpdateGridElement(ge);
        }

        /// <summary>
        /// Takes the element out of both the visual children and the resolver's layout, which
        /// requires the Resolver to be set.
        /// </summary>
        public void RemoveGridElement(IGridElement ge)
        {
            UIElement e = ge as UIElement;
            this.Children.Remove(e);
            this.Resolver.GridLayout.RemoveElement(ge);
        }

        /// <summary>
        /// Maps X to the column and Y to the row. Spans of zero or less become 1, so an element
        /// with Columns 0 and Rows 2 covers one column and two rows.
        /// </summary>
        public void UpdateGridElement(IGridElement ge)
        {
            UIElement e = ge as UIElement;

            ge.ParentGridView = this;

            GridView.SetRow(e, ge.Y);
            GridView.SetColumn(e, ge.X);
            if (ge.Rows > 0)
            {
                GridView.SetRowSpan(e, ge.Rows);
            }
            else
            {
                GridView.SetRowSpan(e, 1);
            }
            if (ge.Columns > 0)
            {
                GridView.SetColumnSpan(e, ge.Columns);
            }
            else
            {
                GridView.SetColumnSpan(e, 1);
            }
        }

        public void UpdateAllGridElements()
        {
            foreach (IGridElement ge in this.Children)
            {
                UpdateGridElement(ge);
            }
        }

        /// <summary>
        /// Only a GridElementDataObject payload whose element is already a child of this view is
        /// handled; anything else returns before base.OnDragOver runs. Of those, only group and
        /// graph controls are moved or resized.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            GridElementDataObject gedo = (e.Data.GetData(typeof(GridElementDataObject)) as GridElementDataObject);
            if (gedo == null)
            {
                return;
            }
            IGridElement ge = gedo.Data;
            Point mousePos = e.GetPosition(this);

            if (!this.Children.Contains(ge as UIElement))
            {
                return;
            }


            if (ge is GroupViewControl || ge is GraphViewControl)
            {
                // Position is rounded down to whole cells. With ActualWidth 400 and 4 columns a
                // cell is 100 wide, so Position.X 130 gives columnMod 100. A move then turns a
                // pointer at X 350 into column floor(250 / 100) = 2.
                double columnMod = gedo.Position.X - (gedo.Position.X % (this.ActualWidth / Columns));
                double rowMod = gedo.Position.Y - (gedo.Position.Y % (this.ActualHeight / Rows));

                if (gedo.Action == GridElementAction.Move)
                {
                    int x = Convert.ToInt16(Math.Floor((mousePos.X - columnMod) / (this.ActualWidth / Columns)));
                    int y = Convert.ToInt16(Math.Floor((mousePos.Y - rowMod) / (this.ActualHeight / Rows)));

                    this.Resolver.SolveFor(ge, x, y, ge.Columns, ge.Rows);
                }
                else if (gedo.Action == GridElementAction.Resize)
                {
                    // The pointer's cell becomes the bottom-right corner, and the spans count from
                    // the element's own X and Y. An element at column 1 with the pointer in column
                    // 3 gets a span of 3 - 1 + 1 = 3.
                    int x = Convert.ToInt16(Math.Floor((mousePos.X) / (this.ActualWidth / Columns)));
                    int y = Convert.ToInt16(Math.Floor((mousePos.Y) / (this.ActualHeight / Rows)));
                    this.Resolver.SolveFor(ge, ge.X, ge.Y, x - ge.X + 1, y - ge.Y + 1);
                }

            }

            base.OnDragOver(e);
        }

        Point startPoint;
        Point offset;

        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            this.startPoint = e.GetPosition(this);

            base.OnMouseDown(e);
        }

        private GridViewSurrogate surrogate;
        /// <summary>
        /// Built once and cached. Resolver, Rows and Columns are taken again on every call, so a
        /// resized view is saved at its new size.
        /// </summary>
        public GridViewSurrogate GetSurrogate()
        {
            if (this.surrogate == null)
            {
                this.surrogate = new GridViewSurrogate();
            }
            this.surrogate.Resolver = this.Resolver;
            this.surrogate.Rows = this.Rows;
            this.surrogate.Columns = this.Columns;
            return this.surrogate;
        }

        /// <summary>
        /// Points the resolver back at this view and re-adds each element held in its layout,
        /// ignoring any add that throws. It then positions every child from its stored X, Y and
        /// spans.
        /// </summary>
        public void Rebuild()
        {
            Resolver.GridView = this;
            foreach (GridLayout.GridElementHolder geh in Resolver.GridLayout.elements)
            {
                IGridElement ge = geh.Element;
                ge.ParentGridView = this;
                try
                {
                    this.Children.Add(ge as UIElement);
                }
                catch (Exception) { }
            }

            UpdateAllGridElements();
        }
    }
}
