/*
 * Shows SplashScreen.png at startup and lets WPF close it automatically once loading finishes.
 */
using System.Windows;

namespace SeltaVan
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            SplashScreen splash = new SplashScreen("SplashScreen.png");
            splash.Show(true);
        }
    }

    
}
