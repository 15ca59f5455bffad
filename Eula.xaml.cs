/*
 * Reads the agreement text from eula.txt when the window is built and exposes it with a prompt for
 * binding. A failed read shows an error and shuts the application down with exit code 2. The
 * button sets DialogResult to true.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Pelbemex.GarleDor
{
    /// <summary>
    /// Логика взаимодействия для Eula.xaml
    /// </summary>
    public partial class Eula : Window
    {
        public string EULA { get; set; }
        public string EULAMessage { get; set; } = "Please read and accept EULA:";


        public Eula()
        {
            // The window is its own DataContext, so the XAML can bind to EULA and EULAMessage.
            DataContext = this;
            try
            {
                using (System.IO.StreamReader sr = new System.IO.StreamReader("eula.txt"))
                {
                    EULA = sr.ReadToEnd();
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Can't load EULA: exiting!", "Error!", MessageBoxButton.OK, MessageBoxImage.Hand);
                Application.Current.Shutdown(2);
            }
            // This still runs after a failed read, because Shutdown does not leave the
            // constructor.
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
