using System.Windows;

namespace Pelbemex.GarleDor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The EULA comes first; the main window is created only when it is accepted. Until then
        /// ShutdownMode is OnExplicitShutdown, so closing the EULA window does not end the program
        /// by itself.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Eula eula = new Eula();
            // A missing eula.txt has already asked for shutdown with code 2.
            if (eula.EULA == null)
            {
                return;
            }

            if (eula.ShowDialog() != true)
            {
                this.Shutdown();
                return;
            }

            MainWindow main = new MainWindow();
            this.ShutdownMode = ShutdownMode.OnMainWindowClose;
            main.Show();
        }
    }
}
