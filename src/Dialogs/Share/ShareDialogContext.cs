/*
 * Holds the account provider that the share page reads, raising a change notification when it is
 * replaced.
 */
using Bobasoft;
using PD.Outputs.Remote.EasyDita;
using PD.Core.PDSettings.Accounts;

namespace ProcessDocumentor.Metro.Dialogs.Share
{
    public class ShareDialogContext : ObservableObject
    {
        private AccountProvider _provider;
        public AccountProvider Provider
        {
            get { return _provider; }
            set { SetProperty(ref _provider, value, "Provider"); }
        }
    }
}
