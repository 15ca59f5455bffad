using System;
using System.Collections.ObjectModel;

namespace Pelbemex.GarleDor.Grids.Elements
{
    /// <summary>
    /// Sensor Groups are collections of <see cref="SensorViewControl"/>s, typically UI Elements.
    /// This is required to determine which sensors can be added to groups, and which are eligable as temperature
    /// sources.
    /// </summary>    
    public interface ISensorGroup
    {
        /// <summary>
        /// The sensor views that belong to this group.
        /// </summary>
        ObservableCollection<SensorViewControl> SensorViewControls { get; set; }

        String GroupName { get; set; }
    }
}
