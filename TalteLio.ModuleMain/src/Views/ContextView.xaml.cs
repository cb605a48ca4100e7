using System.Windows.Controls;

namespace TalteLio.ModuleMain.Views
{
    /// <summary>
    /// Interaction logic for ContextView.xaml
    /// </summary>
    public partial class ContextView : UserControl
    {
        public ContextView()
        {
            InitializeComponent();
        }
    }
}
