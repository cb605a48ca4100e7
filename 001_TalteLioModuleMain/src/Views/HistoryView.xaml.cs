using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TalteLio.ModuleMain.Views
{
	/// <summary>
	/// Interaction logic for HistoryView
	/// </summary>
	public partial class HistoryView : UserControl
	{
		public HistoryView()
		{
			// Loads the markup; it defines only an empty Grid with no named elements.
			InitializeComponent();
		}
	}
}
