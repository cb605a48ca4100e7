using System.Windows.Controls;

namespace TalteLio.ModuleMain.Views {
    public partial class MappingView : UserControl {
        /// <summary>
        /// Class constructor
        /// </summary>
        public MappingView() {
            // Builds the view from MappingView.xaml; element access must come after.
            InitializeComponent();
        }
    }
}
