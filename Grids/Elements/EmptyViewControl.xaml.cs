using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Pelbemex.GarleDor.Grids.Elements
{
    [DataContract]
    public partial class EmptyViewControl : UserControl, IGridElement, INotifyPropertyChanged
    {
        #region Events
        public event EventHandler GridElementSizeChangedEvent;
        public event EventHandler GridElementPositionChangedEvent;
        #endregion Events

        #region Properties

        /// <summary>
        /// Reference to the parent gridview
        /// </summary>
        public GridView ParentGridView { get; set; }

        [DataMember]
        public ISensorGroup ParentGroup { get; set; }

        [DataMember]
        public int X { get; set; }

        [DataMember]
        public int Y { get; set; }

        /// <summary>
        /// The number of rows in the grid that this element will be displayed on
        /// </summary>
        [DataMember]
        public int Rows { get; set; } = 1;

        /// <summary>
        /// Gets or sets the number of columns in the grid that this element will be displayed on
        /// </summary>
        [DataMember]
        public int Columns { get; set; } = 1;

        /// <summary>
        /// The colour of the grid element's view/display
        /// </summary>
        private Brush colour = Brushes.Transparent;
        [DataMember]
        public Brush Colour
        {
            get
            {
                return colour;
            }
            // Every assignment raises a change notification, even when the brush is the same.
            set
            {
                colour = value;
                RaisePropertyChanged("Colour");
            }
        }
        #endregion Properties

        public EmptyViewControl()
        {
            DataContext = this;
            InitializeComponent();
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected override void OnDragEnter(DragEventArgs e)
        {
            // Preview the drop by taking the colour of the element carried in the drag's
            // GridElementDataObject. Other data, such as a file, leaves the cell as it is.
            IGridElement el = (e.Data.GetData(typeof(GridElementDataObject)) as GridElementDataObject)?.Data;
            if (el == null) return;
            Colour = el.Colour;
            RaisePropertyChanged("Colour");
        }
        protected override void OnDragLeave(DragEventArgs e)
        {
            // Leaving without dropping returns the cell to transparent.
            Colour = Brushes.Transparent;
            RaisePropertyChanged("Colour");
        }

        protected override void OnDrop(DragEventArgs e)
        {
            // The cell was only coloured to preview the drop, so it turns transparent again.
            Colour = Brushes.Transparent;
            RaisePropertyChanged("Colour");
            IGridElement el = (e.Data.GetData(typeof(GridElementDataObject)) as GridElementDataObject)?.Data;
            if (el == null) return;
            // Swap grid positions. The dragged element's coordinates are kept in locals before
            // being overwritten, so each side ends at the other's old cell. Example: element at
            // (2,0), this cell at (1,3), giving element (1,3) and cell (2,0).
            var x = el.X;
            var y = el.Y;
            el.X = X;
            el.Y = Y;
            X = x;
            Y = y;
        }

        private void RaisePropertyChanged(string prop)
        {
            // With no subscribers, nothing is raised.
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(prop)); }
        }
    }
}
