using System.Windows;
using System.Windows.Controls;

namespace TalteLio.ModuleMain.Views
{
    /// <summary>
    /// Interaction logic for DataTypeView.xaml
    /// </summary>
    public partial class DataTypeView
    {
        public DataTypeView()
        {
            // Loads the markup; code touching the view's content must run after this call.
            InitializeComponent();
        }
    }
}
