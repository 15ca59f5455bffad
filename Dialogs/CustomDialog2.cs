using System.Collections.Generic;

namespace Pelbemex.GarleDor.Dialogs
{
    /// <summary>
    /// CustomDialog in its button-option form.
    /// </summary>
    public class CustomDialog2 : CustomDialog
    {
        public CustomDialog2(string msg, List<ButtonOption> options)
            : base(msg, options)
        {
        }
    }
}
