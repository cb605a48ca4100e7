using System.Windows;
using System.Windows.Controls;
using System.CodeDom.Compiler;
using System.Windows.Markup;
using System.Resources;
namespace TalteLio.ModuleMain.Views
{
	public partial class PublishEntityView : UserControl
	{
		public PublishEntityView()
		{
			// Loads the XAML layout; named elements stay null until this runs.
			InitializeComponent();
		}
	}
}
