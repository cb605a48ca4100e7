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
