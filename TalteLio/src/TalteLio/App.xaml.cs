using System;
using System.Windows;

using ActiproSoftware.Windows.Themes;
using TalteLio.Properties;

namespace TalteLio
{
    public partial class App : Application
    {
        /// <summary>
        /// Overrides the OnStartup method to apply the saved theme settings and run the bootstrapper.
        /// </summary>
        /// <param name="e">Arguments associated with Startup event.</param>
        protected override void OnStartup(StartupEventArgs e)
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            // Apply saved theme settings
            ThemeManager.AreNativeThemesEnabled = Settings.Default.AreNativeThemesEnabled;
            // Theme settings are applied before the bootstrapper creates any window, so the shell
            // opens with the saved theme.
            ThemeManager.CurrentTheme = Settings.Default.ThemeName.ToString();

            base.OnStartup(e);


            // Run configures the container and region adapters, then creates and shows the shell
            // as the main window.
            var bootstrapper = new BootStrapper();
            bootstrapper.Run();
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.ExceptionObject.ToString(), "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }




    }
}
