using System;
using System.Windows;

namespace WP7Sliders
{
    /// <summary>
    /// The host's part, which the phone does for the app: it creates App and, once App is launched,
    /// shows a new MainPage in a window.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            App app = new App();
            // App's constructor hooked Launching to Startup first, so the page comes after it.
            app.Startup += delegate
            {
                new Window { Title = "WP7Sliders", Width = 480, Height = 800, Content = new MainPage() }.Show();
            };
            app.Run();
        }
    }
}
