/*
 * Checks that every required key and value pair appears, with an equal value, in another
 * dictionary. An empty Filters is met by anything, even null; a non-empty one is never met by
 * null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Pelbemex.GarleDor.Hardware.Filtering
{
    /// <summary>
    /// Key and value pairs that the other side's Filters must carry.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://www.pelbemex.example/Pelbemex.GarleDor.Hardware.Filtering")]
    public class CompatibliltyFilter
    {
        [DataMember]
        public Dictionary<string, string> Filters { get; set; } = new Dictionary<string, string>();

        public bool IsMetBy(Dictionary<string, string> filters)
        {
            foreach (KeyValuePair<string, string> pair in this.Filters)
            {
                string value;
                // Values compare ordinally, so "A" does not meet "a"; extra keys on the other side
                // are ignored.
                if (filters == null || !filters.TryGetValue(pair.Key, out value) || value != pair.Value)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
