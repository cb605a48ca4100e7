using System.Windows;
using System.Windows.Controls;

namespace TalteLio.ModuleMain.Views
{
    public partial class RuleView : UserControl
    {
        public RuleView()
        {
            // grdRules and TxtRuleDetails stay null until this call assigns them.
            InitializeComponent();
        }
    }
}
