/*
 * Shows one port's statistics in a window owned by the main window and bound to itself, and offers
 * a button that resets every counter on that statistics object.
 */
using Pelbemex.GarleDor.Hardware.PortInterfaces;
using System;
using System.Windows;

namespace Pelbemex.GarleDor.Dialogs
{
    /// <summary>
    /// Interaction logic for PortStatsDialog.xaml
    /// </summary>
    public partial class PortStatsDialog : Window
    {
        public PortInterface.PortStats Statistics { get; set; }
        public String StatName { get; set; }

        public PortStatsDialog(PortInterface.PortStats ps, String name)
        {
            this.StatName = name;

            // DataContext is the dialog itself, so the XAML binds to StatName and Statistics; both
            // are assigned before InitializeComponent builds those bindings.
            this.DataContext = this;
            this.Owner = Application.Current.MainWindow;
            this.Statistics = ps;
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Statistics.ResetAllStats();
        }
    }
}
