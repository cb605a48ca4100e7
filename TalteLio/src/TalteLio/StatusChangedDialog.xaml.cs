using System.Windows;

namespace TalteLio
{
    /// <summary>
    /// Shows a notification published by a screen.
    /// </summary>
    public partial class StatusChangedDialog : Window
    {
        public StatusChangedDialog(string message)
        {
            InitializeComponent();
            TxtMessage.Text = message;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
