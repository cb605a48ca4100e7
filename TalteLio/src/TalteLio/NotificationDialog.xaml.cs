using System.Windows;
using TalteLio.Domain.Model;

namespace TalteLio
{
    /// <summary>
    /// Shows the user why what was asked for could not be done.
    /// </summary>
    public partial class NotificationDialog : Window
    {
        public NotificationDialog(UserException exception)
        {
            InitializeComponent();
            TxtMessage.Text = exception.Message;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
