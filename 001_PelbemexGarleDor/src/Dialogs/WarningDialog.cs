namespace Pelbemex.GarleDor.Dialogs
{
    public class WarningDialog : CustomDialog
    {
        public WarningDialog(string msg, string buttonText)
            : base(msg)
        {
        }
    }
}
