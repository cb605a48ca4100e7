using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;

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
