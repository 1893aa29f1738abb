/*
 * Allows only one running instance: a named mutex is created and owned at startup, and a second
 * launch shuts itself down.
 */
using System.Windows;
using ModernMessageBoxLib;
using System.Threading;

namespace CalleVan
{
    public partial class App : Application
    {
        private static Mutex _mutex = null;
        protected override void OnStartup(StartupEventArgs e)
        {
            // Check for existing mutex               
            bool onlyInstance = false;
            // onlyInstance is false when another process already created this mutex; the static
            // field keeps the mutex referenced for the application's lifetime.
            _mutex = new Mutex(true, "CalleVanSingleInstance", out onlyInstance);
            if (!onlyInstance)
                Current.Shutdown();

            base.OnStartup(e);
        }
    }
}
