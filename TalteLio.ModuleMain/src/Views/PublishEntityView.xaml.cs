/*
 * WPF user control code-behind; the constructor only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
namespace TalteLio.ModuleMain.Views
{
	public partial class PublishEntityView : UserControl
	{
		public PublishEntityView()
		{
			InitializeComponent();
		}
	}
}
