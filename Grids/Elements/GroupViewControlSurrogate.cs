/*
 * Holds a group tile's saved state under the data contract name GroupViewControl: grid position
 * and size, colour index, its sensor tiles, its header, the grids of its normal and expanded
 * views, and which view is shown. IsReference lets a tile or grid reached from more than one place
 * be written once and shared on load.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Pelbemex.GarleDor.Grids.Elements
{
    /// <summary>
    /// The group's colour is kept as its index in GraphViewControl.darkColours.
    /// </summary>
    [DataContract(Name = "GroupViewControl", Namespace = "http://www.sensorvendor.example", IsReference = true)]
    public class GroupViewControlSurrogate
    {
        [DataMember(Order = 0)]
        public int X { get; set; }

        [DataMember(Order = 1)]
        public int Y { get; set; }

        [DataMember(Order = 2)]
        public int Rows { get; set; }

        [DataMember(Order = 3)]
        public int Columns { get; set; }

        [DataMember(Order = 4)]
        public int ColourIdx { get; set; }

        /// <summary>
        /// Like the other unordered members, this is written before the five members that have an
        /// Order.
        /// </summary>
        [DataMember]
        public ObservableCollection<SensorViewControl> SensorViewControls { get; set; }

        [DataMember]
        public HeaderViewControl HeaderView { get; set; }

        [DataMember]
        public GridView ExpandedGroupViewGrid { get; set; }

        [DataMember]
        public GridView GroupViewGrid { get; set; }

        [DataMember]
        public bool IsViewExpanded { get; set; }
    }
}
