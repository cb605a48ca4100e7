using System.Windows.Controls;

namespace TalteLio.ModuleMain.Views {
    public partial class MappingImagesView : UserControl {
        /// <summary>
        /// Class constructor
        /// </summary>
        public MappingImagesView() {
            // Builds the view from MappingImagesView.xaml; element access must come after.
            InitializeComponent();
        }
    }
}
