using System.Collections.Generic;

namespace Pelbemex.GarleDor.Dialogs
{
    /// <summary>
    /// SelectionDialog that picks one item. Items show their Name, and SelectedItem is the picked
    /// object itself.
    /// </summary>
    public class AddDialog : SelectionDialog
    {
        public AddDialog(string msg, List<object> items)
            : base(msg, items, null)
        {
        }
    }
}
