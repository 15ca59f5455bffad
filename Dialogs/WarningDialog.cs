using System.Collections.Generic;

namespace Pelbemex.GarleDor.Dialogs
{
    /// <summary>
    /// CustomDialog with a single button that acknowledges the message.
    /// </summary>
    public class WarningDialog : CustomDialog
    {
        public WarningDialog(string msg, string buttonText)
            : base(msg, new List<ButtonOption> { new ButtonOption(buttonText, 1) })
        {
        }
    }
}
