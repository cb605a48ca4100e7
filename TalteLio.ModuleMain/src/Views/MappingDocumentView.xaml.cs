using System.Windows.Controls;

namespace TalteLio.ModuleMain.Views {
    public partial class MappingDocumentView : UserControl {
        /// <summary>
        /// Class constructor
        /// </summary>
        public MappingDocumentView() {
            // Builds the view from MappingDocumentView.xaml; element access must come after.
            InitializeComponent();
        }
    }
}
