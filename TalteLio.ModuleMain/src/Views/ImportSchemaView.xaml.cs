using System.Windows;
using System.Windows.Controls;

namespace TalteLio.ModuleMain.Views
{
	/// <summary>
	/// Interaction logic for ImportSchemaView.xaml
	/// </summary>
	public partial class ImportSchemaView : UserControl
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ImportSchemaView"/> class.
		/// </summary>
		public ImportSchemaView()
		{
			// btnImport and btnClose stay null before this call.
			InitializeComponent();
		}
	}
}
