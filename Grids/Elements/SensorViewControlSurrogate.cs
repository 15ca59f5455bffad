/*
 * Holds a sensor view's grid position, span, colour, sensor and plotted points in a shape
 * DataContractSerializer writes under the contract name SensorViewControl.
 */
using Pelbemex.GarleDor.Hardware.Sensors;
using System.Runtime.Serialization;
using System.Windows.Media;

namespace Pelbemex.GarleDor.Grids.Elements
{
    /// <summary>
    /// IsReference keeps object identity, so a repeated instance is written once and referred to by
    /// id elsewhere.
    /// </summary>
    [DataContract(Name = "SensorViewControl", Namespace = "http://www.sensorvendor.example", IsReference  =true)]
    public class SensorViewControlSurrogate
    {
        [DataMember(Order=0)]
        public int X { get; set; }

        [DataMember(Order = 1)]
        public int Y { get; set; }

        [DataMember(Order = 2)]
        public int Rows { get; set; }

        [DataMember(Order = 3)]
        public int Columns { get; set; }

        [DataMember(Order = 4)]
        public Brush Colour { get; set; }
        [DataMember(Order = 5)]
        public Sensor Sensor { get; set; }
        /// <summary>
        /// Members without Order are written before the ordered ones, alphabetically.
        /// </summary>
        [DataMember]
        public string SensorName { get; set; }
        [DataMember]
        public System.Collections.ObjectModel.ObservableCollection<System.Windows.Point> DataPoints { get; set; }
        [DataMember]
        public bool IsExpanded { get; set; }
    }
}
