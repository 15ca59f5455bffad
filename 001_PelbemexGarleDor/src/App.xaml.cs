using System.Windows;

namespace Pelbemex.GarleDor
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            throw new System.NotImplementedException();
        }
    }
}
