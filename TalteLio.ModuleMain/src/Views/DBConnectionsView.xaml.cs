using System.Windows;
using System.Windows.Controls;

namespace TalteLio.ModuleMain.Views
{
    /// <summary>
    /// Interaction logic for DBConnectionsView.xaml
    /// </summary>
    public partial class DBConnectionsView
    {
        public DBConnectionsView()
        {
            // Builds the view from its markup, so any later setup belongs below.
            InitializeComponent();
        }
    }
}
