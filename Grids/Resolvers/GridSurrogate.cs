/*
 * Places grid elements on a fixed width-by-height cell map. Each cell of layout holds the index
 * into elements of the holder that occupies it, or -1 when free, and each holder keeps its
 * element's intended x, y, w and h. Allocate writes cells without checking overlap, so callers
 * test IsAllocated first, and ApplyAllocation copies the stored rectangles back onto the elements.
 * Free-space searches walk cells by a position number that runs down each column, x times height
 * plus y. GridLayoutSurrogate carries the map as a flat array plus its dimensions for
 * serialization.
 */
using Pelbemex.GarleDor.Grids.Elements;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Pelbemex.GarleDor.Grids.Resolvers
{
    [DataContract(Namespace = "http://www.pelbemex.co.uk",IsReference=true)]
    public class GridLayout
    {
        public int[,] layout { get; set; }
        public List<GridElementHolder> elements { get; set; }

        [DataContract(Namespace = "http://www.pelbemex.co.uk",IsReference=true)]
        public class GridElementHolder
        {
            [DataMember]
            public IGridElement Element { get; set; }
            [DataMember]
            public int x {get;set;}
            [DataMember]
            public int y {get;set;}
            [DataMember]
            public int w {get;set;}
            [DataMember]
            public int h {get;set;}

            public GridElementHolder(IGridElement ge, int x, int y, int w, int h)
            {
                this.Element = ge;
                this.x = x;
                this.y = y;
                this.w = w;
                this.h = h;
            }
        }

        /// <summary>
        /// w is the number of columns (first index) and h the number of rows; every cell starts at
        /// -1.
        /// </summary>
        public GridLayout(int w, int h)
        {
            layout = new int[w, h];
            elements = new List<GridElementHolder>();
            for (int i = 0; i < layout.GetLength(0); i++)
            {
                for (int j = 0; j < layout.GetLength(1); j++)
                {
                    layout[i, j] = -1;
                }
            }
        }

        /// <summary>
        /// Removing a holder shifts the indices of all later ones, so the whole map is wiped and
        /// rebuilt from the remaining holders in list order. An element not in the list changes
        /// nothing.
        /// </summary>
        public void RemoveElement(IGridElement ge)
        {
            GridElementHolder geh = null;
            foreach(GridElementHolder gh in elements)
            {
                if(gh.Element == ge)
                {
                    geh = gh;
                    break;
                }
            }

            if(geh != null)
            {
                elements.Remove(geh);

                for (int i = 0; i < layout.GetLength(0); i++)
                {
                    for (int j = 0; j < layout.GetLength(1); j++)
                    {
                        layout[i, j] = -1;
                    }
                }

                foreach(GridElementHolder newGeh in elements)
                {
                    Allocate(newGeh);
                }
            }

        }

        /// <summary>
        /// Checking two opposite corners bounds the whole rectangle. The holder must already be in
        /// elements, since its list index is what the cells record.
        /// </summary>
        public bool Allocate(GridElementHolder geh)
        {
            if (!IsWithinBounds(geh.x, geh.y))
                return false;

            if (!IsWithinBounds(geh.x + geh.w - 1, geh.y + geh.h - 1))
                return false;

            int pos = elements.IndexOf(geh);
            for (int i = 0; i < geh.w; i++)
            {
                for (int j = 0; j < geh.h; j++)
                {
                    layout[geh.x + i, geh.y + j] = pos;
                }
            }
            return true;
        }

        /// <summary>
        /// Appends a new holder and stamps its index, the last one, over the rectangle; cells
        /// already taken are overwritten.
        /// </summary>
        public bool Allocate(IGridElement ge, int x, int y, int w, int h)
        {
            if (!IsWithinBounds(x, y))
                return false;

            if (!IsWithinBounds(x + w - 1, y + h - 1))
                return false;

            elements.Add(new GridElementHolder(ge, x, y, w, h));

            int pos = elements.Count - 1;

            for (int i = 0; i < w; i++)
            {
                for (int j = 0; j < h; j++)
                {
                    layout[x + i, y + j] = pos;
                }
            }
            return true;
        }

        /// <summary>
        /// Out-of-bounds cells count as taken, so searches treat the grid edge as occupied.
        /// </summary>
        public bool IsAllocated(int x, int y)
        {
            if (!IsWithinBounds(x, y))
                return true;
            if (layout[x, y] != -1)
                return true;

            return false;
        }

        public bool IsAllocated(int x, int y, int w, int h)
        {
            if (!IsWithinBounds(x, y))
                return true;
            if (!IsWithinBounds(x + w - 1, y + h - 1))
                return true;

            for (int i = 0; i < w; i++)
            {
                for (int j = 0; j < h; j++)
                {
                    if (IsAllocated(x + i, y + j))
                        return true;
                }
            }

            return false;
        }

        public bool IsWithinBounds(int x, int y)
        {
            if (x < 0 || x >= layout.GetLength(0) ||
                y < 0 || y >= layout.GetLength(1))
                return false;

            return true;
        }

        /// <summary>
        /// A free cell's -1 index and coordinates outside the map both throw inside the try, and
        /// both give null.
        /// </summary>
        public IGridElement GetAllocation(int x, int y)
        {
            try
            {
                return elements[layout[x, y]].Element;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void ApplyAllocation()
        {
            foreach (GridElementHolder geh in elements)
            {
                geh.Element.X = geh.x;
                geh.Element.Y = geh.y;
                geh.Element.Columns = geh.w;
                geh.Element.Rows = geh.h; 
            }
        }

        public int FindFreeSpace()
        {
            return FindNextFreeSpace(0, 0);
        }

        /// <summary>
        /// Returns the lowest free position at or after (x, y), or -1 when (x, y) is outside the
        /// map or no free cell follows. The loops visit cells in rising position order, so the
        /// first hit is the lowest.
        /// </summary>
        public int FindNextFreeSpace(int x, int y)
        {
            int startPos = GetPos(x, y);
            if (startPos == -1)
                return -1;

            for (int i = 0; i < layout.GetLength(0); i++)
            {
                for (int j = 0; j < layout.GetLength(1); j++)
                {
                    if (GetPos(i, j) >= startPos)
                    {
                        if (!IsAllocated(i, j))
                        {
                            return GetPos(i, j);
                        }
                    }
                }
            }
            return -1;
        }

        public int FindFreeSpace(int w, int h)
        {
            return FindNextFreeSpace(0, 0, w, h);
        }

        /// <summary>
        /// Starting from the first free cell at or after (x, y), each free cell is tried as the
        /// corner of a w by h block; out-of-bounds cells count as taken, so blocks that overrun the
        /// edge fail. On failure the search resumes one position later, and once that passes the
        /// last cell GetX returns the width, GetPos gives -1 and the loop ends.
        /// </summary>
        public int FindNextFreeSpace(int x, int y, int w, int h)
        {
            int startPos = FindNextFreeSpace(x, y);
            if (startPos == -1)
                return -1;

            int j = GetX(startPos);
            int k = GetY(startPos);

            while ((startPos = FindNextFreeSpace(j, k)) != -1)
            {
                bool free = true;
                for (int i = 0; i < w; i++)
                {
                    for (int l = 0; l < h; l++)
                    {
                        if (IsAllocated(GetX(startPos) + i, GetY(startPos) + l))
                        {
                            free = false;
                            break;
                        }
                    }
                    if (!free)
                        break;
                }
                if (!free)
                {
                    j = GetX(startPos + 1);
                    k = GetY(startPos + 1);
                }
                else
                {
                    return startPos;
                }
            }

            return -1;
        }

        /// <summary>
        /// Column-major numbering: with 3 rows, cell (2, 1) is 2 * 3 + 1 = 7, and GetX(7) = 2,
        /// GetY(7) = 1 recover it. Out-of-range coordinates give -1.
        /// </summary>
        public int GetPos(int x, int y)
        {
            int w = layout.GetLength(0);
            int h = layout.GetLength(1);

            if (x < 0 || x >= w || y < 0 || y >= h)
                return -1;

            return x * (h) + (y % h);
        }

        public int GetX(int pos)
        {
            int h = layout.GetLength(1);
            return pos / (h);
        }

        public int GetY(int pos)
        {
            int h = layout.GetLength(1);
            return pos % h;
        }
    }

    /// <summary>
    /// Holds the map flattened to w * h entries, with Rows and Columns recording the dimensions the
    /// flat array lacks; the constructor leaves every entry at 0 and elements unset.
    /// </summary>
    [DataContract(Namespace = "http://www.pelbemex.co.uk",IsReference=true)]
    public class GridLayoutSurrogate
    {
        [DataMember]
        public int[] layout { get; set; }
        [DataMember]
        public List<GridLayout.GridElementHolder> elements { get; set; }
        [DataMember]
        public int Rows { get; set; }
        [DataMember]
        public int Columns { get; set; }

        public GridLayoutSurrogate(int w, int h)
        {
            layout = new int[w * h];
            Rows = h;
            Columns = w;
        }
    }
}
