/*
 * Second page of the test dialog; its button closes the whole dialog.
 */
using System.Windows;
using PD.Core.DialogService;
using ProcessDocumentor.Metro.DialogService;

namespace ProcessDocumentor.Metro.Dialogs.TestDialog
{
    public partial class Page2 : DialogPage
    {
        public Page2(IDialogNavigation navigation)
        {
            InitializeComponent();
            Navigation = navigation;
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // Close does nothing when the dialog is already closed.
            Navigation.Close();
        }
    }
}
