/*
 * Base for strategies that place a GridView's children into a column-by-row GridLayout. Subclasses
 * place single elements through SolveFor, while SolveClean rebuilds the whole layout from scratch.
 * Only the layout is serialized.
 */
using Pelbemex.GarleDor.Grids.Elements;
using System.Runtime.Serialization;
using System.Windows;

namespace Pelbemex.GarleDor.Grids.Resolvers
{
    /// <summary>
    /// IsReference keeps a shared resolver as one object in the serialized graph. The KnownType
    /// entries let the two listed subclasses round-trip through a GridResolver-typed member.
    /// </summary>
    [DataContract(Namespace = "http://www.sensorgrid.example", IsReference = true), KnownType(typeof(StaticGridResolver)), KnownType(typeof(OrderedGridResolver))]
    public abstract class GridResolver
    {
        
        /// <summary>
        /// This field is not a data member, so a deserialized resolver has no view until one is
        /// assigned. While it has none, SolveClean returns true and does nothing.
        /// </summary>
        private GridView gridView;


        [DataMember(Order=0)]
        public GridLayout GridLayout { get; set; }

      

       
        public GridView GridView { 
            get
            {
                return gridView;
            }
            set
            {
                gridView = value;

            }
        }

        public GridResolver(GridView gv)
            : this()
        {
            GridView = gv;
            // gv must be non-null. The layout starts empty at the view's size.
            GridLayout = new GridLayout(gv.Columns, gv.Rows);
        }
        public GridResolver()
        {
        }

        public abstract bool SolveFor(IGridElement ge, int x,
            int y, int w, int h);

        public virtual bool SolveClean()
        {

            if (GridView == null)
            {
                return true;
            }

            var gl = new GridLayout(GridView.Columns, GridView.Rows);
            bool ret = true;

            foreach (IGridElement c in GridView.Children)
            {

                // Every child searches from the top-left cell, so children claim space in
                // collection order. A child that fits nowhere is hidden and makes the result
                // false. A failed Allocate returns before the new layout is applied or stored.
                var i = gl.FindNextFreeSpace(0, 0,
                  c.Columns, c.Rows);
                if (i != -1)
                {
                    var isSpace = gl.Allocate(c, gl.GetX(i), gl.GetY(i), 
                        c.Columns, c.Rows);

                    if (!isSpace)
                    {
                        return false;
                    }
                    (c as UIElement).Visibility = Visibility.Visible;
                }
                else
                {
                    (c as UIElement).Visibility = Visibility.Hidden;
                    ret = false;
                }

            }
            gl.ApplyAllocation();

            GridView.UpdateAllGridElements();

            GridLayout = gl;

            return ret;
        }



    }
}
