using System.Windows.Controls;

namespace TalteLio.ModuleMain.Views {
    public partial class MappingRequirementsView : UserControl {
        /// <summary>
        /// Class constructor
        /// </summary>
        public MappingRequirementsView() {
            // Builds the view from MappingRequirementsView.xaml; element access must come after.
            InitializeComponent();
        }
    }
}
