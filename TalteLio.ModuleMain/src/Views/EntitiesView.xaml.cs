using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;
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
            // Assigns grdEntities, the columns, CboContext, txtBox and both check boxes; each
            // stays null until this call returns.
            InitializeComponent();
        }
    }
}
