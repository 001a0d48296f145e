using System;
using System.Windows;

namespace RetomHF64
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            MainWindow window = new MainWindow();
            try
            {
                window.Show();
            }
            catch (InvalidOperationException)
            {
                // The window closed itself in its constructor: another instance is running.
                Shutdown();
            }
        }
    }
}
