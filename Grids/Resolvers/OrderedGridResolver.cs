/*
 * Resolves a drop by reordering, not by placing. The dragged element takes the index in the grid's
 * Children of the element that holds the drop cell, and SolveClean then lays the children out
 * again. The width and height arguments are not used.
 */
using Pelbemex.GarleDor.Grids.Elements;
using System.Runtime.Serialization;
using System.Windows;

namespace Pelbemex.GarleDor.Grids.Resolvers
{
    [DataContract(Namespace = "http://www.pelbemex.co.uk",IsReference=true)]
    public class OrderedGridResolver : GridResolver
    {
        public OrderedGridResolver(GridView gv) : base(gv)
        {

        }

        public override bool SolveFor(IGridElement ge, int x, int y, int w, int h)
        {
            IGridElement dropTarget = GridLayout.GetAllocation(x, y);
            // An empty cell, or an occupant that is not among the children, leaves the order as it
            // is and returns false.
            if (dropTarget != null)
            {
                int dropTargetIndex =
                    GridView.Children.IndexOf(dropTarget as UIElement);
                if (dropTargetIndex != -1)
                {
                    UIElement dragElement = ge as UIElement;
                    // Removing first shifts the later indices down. For [A,B,C], dropping A on C
                    // gives [B,C,A], and dropping C on A gives [C,A,B].
                    GridView.Children.Remove(dragElement);
                    GridView.Children.Insert(dropTargetIndex, dragElement);
                    return SolveClean();
                }
            }

            return false;
        }
    }
}
