/*
 * Describes a listable item by name, friendly name, details and id, plus a dictionary of string
 * filters.
 */
using System.Collections.Generic;

namespace Pelbemex.GarleDor.Hardware.Filtering
{
    public interface IListItemFilter
    {
        Dictionary<string, string> Filters { get; set; }
        string Name { get; set; }
        string FriendlyName { get; set; }
        string Details { get; set; }
        string Id { get; set; }
    }
}
