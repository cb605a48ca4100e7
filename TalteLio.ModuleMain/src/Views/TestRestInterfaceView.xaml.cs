/*
 * WPF user control code-behind that only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace TalteLio.ModuleMain.Views
{
    public partial class TestRestInterfaceView : UserControl
    {
        public TestRestInterfaceView()
        {
            // XAML-named elements stay null until this call.
            InitializeComponent();
        }
    }
}
