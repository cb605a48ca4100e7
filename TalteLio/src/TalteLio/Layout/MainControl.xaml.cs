/*
 * Hosts the main ribbon UI and handles the ribbon's ApplicationExit command. When the app is
 * hosted in a browser, it navigates the hosting Page to the startup URI or asks the user to close
 * the browser. Otherwise, it closes the window that contains MainRibbon.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ActiproSoftware.Windows.Media;
using ActiproSoftware.Windows.Controls.Ribbon.Input;


namespace TalteLio.Layout
{
    public partial class MainControl : UserControl
    {

        public MainControl()
        {
            InitializeComponent();

            // The binding lives on this control, so the routed exit command is handled only when
            // it is raised from inside this control's tree.
            this.CommandBindings.Add(new CommandBinding(MenuCommands.ApplicationExit, applicationExitCommand_Execute));
        }

        void applicationExitCommand_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // If hosted inside a browser, let the Page/Frame handle the navigation back
            if (System.Windows.Interop.BrowserInteropHelper.IsBrowserHosted)
            {
                // GetAncestor gives null when there is no Page above this control, and casting
                // that null is allowed.
                var page = (Page)VisualTreeHelperExtended.GetAncestor(this, typeof(Page));
                if (page != null)
                {
                    // Back navigate to the host application
                    if (page.NavigationService.CanGoBack)
                    {
                        // Navigates to the startup URI rather than calling GoBack, so the user
                        // lands on the app's entry page.
                        page.NavigationService.Navigate(Application.Current.StartupUri);
                        return;
                    }
                }
                // Reached when there is no Page ancestor or when the Page has no back history.
                MessageBox.Show("Close the browser window to exit.");
            }
            else
            {
                // Close the owning Window
                var window = (Window)VisualTreeHelperExtended.GetAncestor(MainRibbon, typeof(Window));
                if (window != null)
                    window.Close();
            }
        }


    }
}
