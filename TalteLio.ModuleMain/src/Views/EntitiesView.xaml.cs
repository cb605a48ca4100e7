using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.DataGrid;

namespace TalteLio.ModuleMain.Views
{
    /// <summary>
    /// Interaction logic for EntitiesView.xaml
    /// </summary>
    public partial class EntitiesView
    {
        public EntitiesView()
        {
            // Assigns grdEntities, the columns, CboContext, txtSearchText and both check boxes; each
            // stays null until this call returns.
            InitializeComponent();
        }
    }
}
