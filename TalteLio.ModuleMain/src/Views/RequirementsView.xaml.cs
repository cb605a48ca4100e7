/*
 * Code-behind for a WPF user control that adds no behavior beyond loading its XAML markup.
 */
using System.Windows.Controls;

namespace TalteLio.ModuleMain.Views {    
    public partial class RequirementsView : UserControl {
        /// <summary>
        /// Class constructor
        /// </summary>
        public RequirementsView() {
            InitializeComponent();
        }
    }    
}
