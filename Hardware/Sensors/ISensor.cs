using Pelbemex.GarleDor.Hardware.Filtering;
using Pelbemex.GarleDor.Hardware.Sensors.Capabilities;
using System.Collections.Generic;
using System.ComponentModel;

namespace Pelbemex.GarleDor.Hardware.Sensors
{
    /// <summary>
    /// Sensors carry their own filter, so compatibility can be checked from either side.
    /// </summary>
    interface ISensor : IListItemFilter, INotifyPropertyChanged
    {
        string Name { get; set; }
        /// <summary>
        /// Declared as long, wider than a single-byte bus address.
        /// </summary>
        long SlaveAddress { get; set; }
        bool IsAttached { get; set; }
        bool IsError { get; set; }
        List<Capability> Capabilities { get; set; }
        /// <summary>
        /// Defines properites that ports must have in order for them to be compatible 
        /// with this sensor
        /// </summary>
        CompatibliltyFilter CFilter { get; set; }
    }
}
