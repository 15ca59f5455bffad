/*
 * Shows a message with either the fixed buttons or a caller-supplied list of option buttons, and
 * closes as a modal dialog. The message-only constructor sets the text and builds the view. The
 * other two constructors chain to it and then change properties, raising PropertyChanged because
 * the bindings have already read the old values. Fixed buttons report the choice through Option;
 * option buttons report it through OptionResult and DialogResult.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;


namespace Pelbemex.GarleDor.Dialogs
{
    /// <summary>
    /// Interaction logic for CustomDialog.xaml
    /// </summary>
    public partial class CustomDialog : Window, INotifyPropertyChanged
    {
        public CustomDialog(string msg)
        {
            DialogMsg = msg;
            // Overrides the "Cancel" default, so the message-only form gets CancelText "No".
            CancelText = "No";

            this.DataContext = this;
            Owner = Application.Current.MainWindow;
            InitializeComponent();
        }

        public CustomDialog(string msg, string okText, string ok2Text, string cancelText) : this(msg)
        {
            OkText = okText;
            Ok2Text = ok2Text;
            CancelText = cancelText;
            Button2Visibility = Visibility.Visible;
            // By this point the chained constructor has already run InitializeComponent with
            // DataContext set, so these notifications are what bring the new texts and the second
            // button's visibility into the view.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("OkText"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Ok2Text"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CancelText"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Button2Visibility"));
        }

        /// <summary>
        /// One button for each option, in place of the buttons above. The chosen option's Result
        /// becomes OptionResult. A Result of 0 declines: it closes with DialogResult false, so
        /// "No" and "Cancel" never read as a confirmation. Any other Result closes with true.
        /// </summary>
        public CustomDialog(string msg, List<ButtonOption> options) : this(msg)
        {
            ButtonOptions = options;
            // Hides the fixed buttons by switching ButtonsVisibility to Collapsed, announced below
            // for the same reason as in the three-button constructor.
            ButtonsVisibility = Visibility.Collapsed;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ButtonOptions"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ButtonsVisibility"));
        }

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

        /// <summary>
        /// Builds a fresh list on every read, so one caller's changes never reach another; "No"
        /// carries Result 0 and so closes with DialogResult false.
        /// </summary>
        public static List<ButtonOption> YesNoButtons
        {
            get { return new List<ButtonOption> { new ButtonOption("Yes", 1), new ButtonOption("No", 0) }; }
        }

        public string DialogMsg { get; set; }
        public string OkText { get; set; } = "Yes";
        public string Ok2Text { get; set; } = "No";
        public string CancelText { get; set; } = "Cancel";
        public Visibility Button2Visibility { get; set; } = Visibility.Collapsed;
        public Visibility ButtonsVisibility { get; set; } = Visibility.Visible;
        public List<ButtonOption> ButtonOptions { get; set; }
        public int OptionResult { get; private set; }

        /// <summary>
        /// Set by the two fixed-button handlers, 0 from Button_Click and 1 from Button_Click_1;
        /// both close with DialogResult true, so callers can tell them apart only by this value.
        /// </summary>
        public int Option = 0;
        // Important, enable dynamic binding
        public event PropertyChangedEventHandler PropertyChanged = null;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Option = 0;
            DialogResult = true;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Option = 1;
            DialogResult = true;
        }

        private void OptionButton_Click(object sender, RoutedEventArgs e)
        {
            // Each option button's DataContext must be the ButtonOption it shows; the cast yields
            // that option's Result.
            OptionResult = ((sender as Button).DataContext as ButtonOption).Result;
            DialogResult = OptionResult != 0;
        }
    }
}
