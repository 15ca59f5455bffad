/*
 * Recomputes element positions on a grid sized from GridView.Columns and GridView.Rows. SolveFor
 * places an optional element at a required rectangle first, then each child at its current
 * position in Children order; children that overlap or don't fit are deferred and moved to the
 * first free block of their size in position order. Nothing is written back unless every element
 * finds room; then the positions are applied, the layout is stored and the view is refreshed.
 */
using Pelbemex.GarleDor.Grids.Elements;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;

namespace Pelbemex.GarleDor.Grids.Resolvers
{
    [DataContract(Namespace="http://www.pelbemex.co.uk",IsReference=true)]
    public class StaticGridResolver : GridResolver
    {
        public StaticGridResolver(GridView gv) : base(gv)
        {

        }

        public StaticGridResolver() : base()
        {

        }

        /// <summary>
        /// With no forced element this just repacks the existing children.
        /// </summary>
        public override bool SolveClean()
        {
            return SolveFor(null, 0, 0, 0, 0);
        }

        public override bool SolveFor(IGridElement ge, int x, int y, int w, int h)
        {
            GridLayout gl = new GridLayout(GridView.Columns,GridView.Rows);
            List<IGridElement> fullElements = new List<IGridElement>(); 

            if(ge != null)
            {
                if (w < 1 || h < 1)
                    return false;

                if(!gl.IsAllocated(x,y,w,h))
                    gl.Allocate(ge,x,y,w,h);
                else
                    return false;
            }

            foreach (IGridElement gridEle in GridView.Children)
            {
                // The forced element may already be a child; it is skipped here so it keeps the
                // requested rectangle.
                if (gridEle != ge)
                {
                    if (!gl.IsAllocated(gridEle.X, gridEle.Y, gridEle.Columns, gridEle.Rows))
                        gl.Allocate(gridEle, gridEle.X, gridEle.Y, gridEle.Columns, gridEle.Rows);
                    else
                        fullElements.Add(gridEle);
                }
            }

            foreach (IGridElement gridEle in fullElements)
            {
                int pos = gl.FindFreeSpace(gridEle.Columns, gridEle.Rows);
                if (pos != -1)
                    gl.Allocate(gridEle, gl.GetX(pos), gl.GetY(pos), gridEle.Columns, gridEle.Rows);
                else
                    return false;
            }

            gl.ApplyAllocation();

            GridLayout = gl;
            GridView.UpdateAllGridElements();

            return true;
        }
    }
}
