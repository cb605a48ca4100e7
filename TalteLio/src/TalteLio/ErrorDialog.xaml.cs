using System;
using System.Windows;

namespace TalteLio
{
    /// <summary>
    /// Shows an unexpected error (or a data layer error) to the user.
    /// </summary>
    public partial class ErrorDialog : Window
    {
        public ErrorDialog(Exception exception)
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
