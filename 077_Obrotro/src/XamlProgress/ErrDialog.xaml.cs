/*
 * Window that shows an error message and closes when OK is pressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;



namespace XamlProgress
{
    /// <summary>
    /// Interaction logic for ErrDialog.xaml
    /// </summary>
    public partial class ErrDialog : Window
    {
        public ErrDialog(string message)
        {
            InitializeComponent();
            ErrorText.Text = message;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Close is invoked synchronously on the application's dispatcher.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => { Close(); }));
        }
    }
}
