using ActiproSoftware.Windows.Controls.Ribbon.Controls;

namespace TalteLio.Layout.Common
{
    /// <summary>
    /// Code behind class for the MainApplicationMenu control
    /// </summary>
    public partial class MainApplicationMenu : ApplicationMenu
    {
        /// <summary>
        /// Loads the content declared in the companion XAML.
        /// </summary>
        public MainApplicationMenu()
        {
            InitializeComponent();
        }
    }
}
