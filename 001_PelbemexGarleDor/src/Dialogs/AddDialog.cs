using System.Collections.Generic;

namespace Pelbemex.GarleDor.Dialogs
{
    public class AddDialog : SelectionDialog
    {
        public AddDialog(string msg, List<object> items)
            : base(msg, items, null)
        {
        }
    }
}
