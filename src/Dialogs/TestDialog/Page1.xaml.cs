/*
 * First page of a test dialog; its button moves the dialog on.
 */
using System.Windows;
using PD.Core.DialogService;
using ProcessDocumentor.Metro.DialogService;

namespace ProcessDocumentor.Metro.Dialogs.TestDialog
{
    public partial class Page1 : DialogPage
    {
        public Page1(IDialogNavigation navigation)
        {
            InitializeComponent();
            // No model is set, so showing this page calls no OnNavigatedTo.
            Navigation = navigation;
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // Past the last page, GoForward closes the dialog instead.
            Navigation.GoForward(null);
        }
    }
}
