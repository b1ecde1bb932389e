using System.Windows;

namespace SeltaVan
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            SplashScreen splash = new SplashScreen("SplashScree.png"); // splashScreen 이 있는 안되는 모양이다..
            splash.Show(true);
        }
    }

    
}
