using System.Collections.Generic;

namespace Pelbemex.GarleDor.Dialogs
{
    public class CustomDialog2 : CustomDialog
    {
        public class ButtonOption
        {
            public ButtonOption(string text, int result)
            {
                this.Text = text;
                this.Result = result;
            }

            public string Text { get; private set; }
            public int Result { get; private set; }
        }

        public static List<ButtonOption> YesNoButtons
        {
            get { return new List<ButtonOption> { new ButtonOption("Yes", 1), new ButtonOption("No", 0) }; }
        }

        public CustomDialog2(string msg, List<ButtonOption> options)
            : base(msg)
        {
        }

        public int OptionResult { get; private set; }
    }
}
