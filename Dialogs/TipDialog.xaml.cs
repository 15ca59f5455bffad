/*
 * Pages through an array of FlowDocument tips one at a time and exposes the setting that decides
 * whether tips show at startup. The array is looked up once as the resource "Tips", and tipIdx
 * marks the current tip. The back and next handlers move tipIdx within bounds and raise
 * PropertyChanged for the computed CurrentTip, which the view has no other way to learn has
 * changed.
 */
using Pelbemex.GarleDor.Properties;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;


namespace Pelbemex.GarleDor.Dialogs
{
    /// <summary>
    /// TipDialog.xaml 的交互逻辑
    /// </summary>
    public partial class TipDialog : Window, INotifyPropertyChanged
    {
        public TipDialog()
        {
            // Runs before InitializeComponent, so resources declared in this window's own XAML are
            // not yet loaded when "Tips" is looked up.
            tips = (FlowDocument[])this.TryFindResource("Tips");

            this.DataContext = this;
            Owner = Application.Current.MainWindow;
            InitializeComponent();
        }


        FlowDocument[] tips;

        // Important, enable dynamic binding
        public event PropertyChangedEventHandler PropertyChanged = null;

        public void RaisePropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }


        int tipIdx = 0;

        public FlowDocument CurrentTip
        {
            get
            {
                // Any index outside the array, including 0 on an empty array, gives null.
                if (tipIdx >= 0 && tipIdx < tips.Length)
                {
                    return tips[tipIdx];
                }
                else
                {
                    return null;
                }
            }
        }



        public bool ShowAtStartup
        {
            get { return Settings.Default.ShowTipsAtStartup; }
            // Changes only Settings.Default in memory; this class never calls Save.
            set { Settings.Default.ShowTipsAtStartup = value; }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the first tip but still raises the notification; the next handler below
            // likewise stops at the last, so with three tips tipIdx stays between 0 and 2.
            if (tipIdx > 0) tipIdx--;
            RaisePropertyChanged("CurrentTip");
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (tipIdx < tips.Length - 1) tipIdx++;
            RaisePropertyChanged("CurrentTip");
        }




    }
}
