/*
 * WPF user control code-behind whose constructor only loads the control's XAML layout.
 */
using System.Windows.Controls;

namespace TalteLio.ModuleMain.Views
{
    public partial class SearchView : UserControl
    {
        public SearchView()
        {
            // Builds the XAML layout.
            this.InitializeComponent();
        }
    }
}
