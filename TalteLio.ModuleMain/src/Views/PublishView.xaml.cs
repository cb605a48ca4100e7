/*
 * WPF user control code-behind whose constructor only builds the layout declared in its XAML.
 */
using System.Windows.Controls;

namespace TalteLio.ModuleMain.Views {   
    public partial class PublishView : UserControl {
        /// <summary>
        /// Class constructor
        /// </summary>
        public PublishView() {
            InitializeComponent();
        }
    }   
}
