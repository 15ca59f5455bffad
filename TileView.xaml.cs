using Pelbemex.GarleDor.Grids;
using System.ComponentModel;
using System.Windows.Controls;

namespace Pelbemex.GarleDor
{
    /// <summary>
    /// The tile view: the current page of the grid and its commands.
    /// </summary>
    public partial class TileView : UserControl, INotifyPropertyChanged
    {
        public TileView()
        {
            this.GVM = new GridViewManager(4, 4);
            this.DataContext = this;
            InitializeComponent();
        }

        private GridViewManager gvm;

        /// <summary>
        /// A loaded session replaces the manager, so the change is announced.
        /// </summary>
        public GridViewManager GVM
        {
            get { return this.gvm; }
            set
            {
                this.gvm = value;
                this.RaisePropertyChanged("GVM");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
