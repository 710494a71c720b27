/*
 * Configures log4net from the application's XML configuration before the base startup runs, so
 * logging is ready first.
 */
using System.Windows;

namespace Cordova
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            log4net.Config.XmlConfigurator.Configure();
            base.OnStartup(e);
        }
    }
}
