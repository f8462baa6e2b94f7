/*
 * Builds the account-connection dialog's authentication page and binds it to an
 * AuthenticationPageModel.
 */
using PD.Core.DialogService;
using ProcessDocumentor.Metro.DialogService;

namespace ProcessDocumentor.Metro.Dialogs.AccountConnect
{
    public partial class AuthenticationPage : DialogPage
    {
        public AuthenticationPage(IDialogNavigation navigation)
        {
            InitializeComponent();
            // Set before Model, so the Model setter hands the new model this navigation.
            Navigation = navigation;
            Model = new AuthenticationPageModel();
        }
    }
}
