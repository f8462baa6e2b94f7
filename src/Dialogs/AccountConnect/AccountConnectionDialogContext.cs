using Bobasoft;
using PD.Core.PDSettings.Accounts;

namespace ProcessDocumentor.Metro.Dialogs.AccountConnect
{
    /// <summary>
    /// State shared by the pages of the account-connection dialog: the provider being connected.
    /// </summary>
    public class AccountConnectionDialogContext : ObservableObject
    {
        private AccountProvider _provider;

        public AccountProvider Provider
        {
            get { return _provider; }
            set { SetProperty(ref _provider, value); }
        }
    }
}
