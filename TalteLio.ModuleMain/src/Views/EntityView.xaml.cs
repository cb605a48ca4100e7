using System.Windows;
using System.Windows.Controls;

namespace TalteLio.ModuleMain.Views
{
    /// <summary>
    /// Interaction logic for EntityView.xaml
    /// </summary>
    public partial class EntityView
    {
        public EntityView()
        {
            // Loads the markup; code using the view's elements has to follow this call.
            InitializeComponent();
        }
    }
}
