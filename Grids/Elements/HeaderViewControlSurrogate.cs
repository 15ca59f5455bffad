/*
 * Holds a group header's saved grid position, size and group name under the data contract name
 * HeaderViewControl; IsReference writes a shared header only once.
 */
using System.Runtime.Serialization;

namespace Pelbemex.GarleDor.Grids.Elements
{
    [DataContract(Name = "HeaderViewControl", Namespace = "http://www.sensorvendor.example", IsReference = true)]
    public class HeaderViewControlSurrogate
    {
        [DataMember(Order = 0)]
        public int X { get; set; }

        [DataMember(Order = 1)]
        public int Y { get; set; }

        [DataMember(Order = 2)]
        public int Rows { get; set; }

        [DataMember(Order = 3)]
        public int Columns { get; set; }

        [DataMember]
        public string GroupName { get; set; }
    }
}
