/*
 * Holds a graph tile's saved state under the data contract name GraphViewControl: grid position
 * and size, colour, series renderers, time window and expanded state. IsReference writes an object
 * reached twice only once and shares it again on load.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Windows.Media;

namespace Pelbemex.GarleDor.Grids.Elements
{
    [DataContract(Name = "GraphViewControl", Namespace = "http://www.sensorvendor.example", IsReference = true)]
    public class GraphViewControlSurrogate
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
        public Brush Colour { get; set; }

        /// <summary>
        /// The data contract serializer writes members without Order first, alphabetically, and
        /// then X, Y, Rows, Columns and Colour in their Order.
        /// </summary>
        [DataMember]
        public int CurColour { get; set; }

        [DataMember]
        public ObservableCollection<SeriesRenderer> SeriesRenderers { get; set; }

        [DataMember]
        public double TimeWindow { get; set; }

        [DataMember]
        public bool IsExpanded { get; set; }
    }
}
