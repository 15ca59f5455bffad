using Pelbemex.GarleDor.Hardware.Sensors;
using System;
using System.Windows;

namespace Pelbemex.GarleDor.Grids.Elements
{
    /// <summary>
    /// Payload carried while a grid element is dragged.
    /// </summary>
    public class GridElementDataObject
    {
        /// <summary>
        /// The IGridElement that the data relates to.
        /// </summary>
        public IGridElement Data { get; set; }

        /// <summary> 
        /// The type of the data. Used for type comparison.
        /// </summary>
        public Type Type { get; private set; }

        /// <summary>
        /// The action to be performed.
        /// </summary>
        public GridElementAction Action { get; set; }

        /// <summary>
        /// Gets / Sets the drag position of the data.
        /// </summary>
        public Point Position { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public GridElementDataObject(IGridElement data, GridElementAction action, Point position)
        {
            Data = data;
            // Data must not be null: its runtime type is read here and kept for type comparison.
            Type = Data.GetType();
            Action = action;
            Position = position;
        }
    }
}
