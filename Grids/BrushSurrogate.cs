using System.Runtime.Serialization;

namespace Pelbemex.GarleDor.Grids
{
    /// <summary>
    /// A brush has no data contract, so it is written as its colour string, e.g. "#FF8B0000".
    /// </summary>
    [DataContract(Name = "Brush", Namespace = "http://www.sensorgrid.example")]
    public class BrushSurrogate
    {
        [DataMember]
        public string Colour { get; set; }
    }
}
