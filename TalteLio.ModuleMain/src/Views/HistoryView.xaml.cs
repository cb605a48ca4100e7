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
			// Loads the markup: the entity and mapping document choices and the history grid.
			InitializeComponent();
		}
	}
}
