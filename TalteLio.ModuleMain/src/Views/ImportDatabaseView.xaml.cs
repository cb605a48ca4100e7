using System.Windows;
using System.Windows.Controls;

namespace TalteLio.ModuleMain.Views
{
	/// <summary>
	/// Interaction logic for ImportDatabaseView.xaml
	/// </summary>
	public partial class ImportDatabaseView : UserControl
	{
		///<summary>
		/// Initializes a new instance of the <see cref="ImportDatabaseView"/> class.
		///</summary>
		public ImportDatabaseView()
		{
			// Fields like grdDbAttributes and btnImport are null until this call loads the markup.
			InitializeComponent();
		}
	}
}
