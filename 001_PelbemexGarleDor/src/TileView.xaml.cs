using Pelbemex.GarleDor.Grids;
using System.Windows.Controls;

namespace Pelbemex.GarleDor
{
    /// <summary>
    /// The tile view: the current page of the grid and its commands.
    /// </summary>
    public partial class TileView : UserControl
    {
        public TileView()
        {
            this.GVM = new GridViewManager(4, 4);
            this.DataContext = this;
            InitializeComponent();
        }

        public GridViewManager GVM { get; set; }
    }
}
