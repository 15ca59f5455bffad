using System;
using System.Windows.Media;

namespace Pelbemex.GarleDor.Grids.Elements
{
    /// <summary>
    /// Describes an object which can be member of a <see cref="GridView"/>
    /// </summary>
    public interface IGridElement
    {
        /// <summary>
        /// Gets or sets the X position (column) of the <see cref="IGridElement"/>
        /// </summary>
        Int32 X { get; set; }

        /// <summary>
        /// Gets or sets the Y position (row) of the <see cref="IGridElement"/>
        /// </summary>
        Int32 Y { get; set; }

        /// <summary>
        /// Gets or sets the number of rows that this object occupies on the <see cref="GridView"/>.
        /// </summary>
        Int32 Rows { get; set; }

        /// <summary>
        /// Gets or sets the number of columns that this object occupies on the <see cref="GridView"/>.
        /// </summary>
        Int32 Columns { get; set; }

        /// <summary>
        /// Gets or sets the background colour of the Element.
        /// Note that this does not have any effect on the data!
        /// </summary>
        Brush Colour { get; set; }

        /// <summary>
        /// The GridView that currently holds this element.
        /// </summary>
        GridView ParentGridView { get; set; }

        /// <summary>
        /// Raised when Rows or Columns change, so the grid can lay the element out again.
        /// </summary>
        event EventHandler GridElementSizeChangedEvent;

        /// <summary>
        /// Raised when X or Y change.
        /// </summary>
        event EventHandler GridElementPositionChangedEvent;
    }

    /// <summary>
    /// Describes the different actions that each grid element behaviour must do.
    /// </summary>
    public enum GridElementAction { Move, Resize, Fill }
}
