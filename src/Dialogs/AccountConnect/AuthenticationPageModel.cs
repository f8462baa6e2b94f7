/*
 * Finishes the Dropbox sign-in once the user has authorized a request token. The token arrives in
 * the navigation options. The continue command exchanges it for an account, stores the account
 * among the connected accounts and announces the change. Services are resolved only outside design
 * mode.
 */
using System;
using Bobasoft;
using Bobasoft.Presentation;
using PD.Common.Logging;
using PD.Core.DialogService;
using PD.Core.Messaging;
using PD.Core.PDSettings;
using PD.Core.UI;
using PD.Outputs.Remote.Dropbox;
using Spring.Social.OAuth1;
using ProcessDocumentor.Metro.DialogService;

namespace ProcessDocumentor.Metro.Dialogs.AccountConnect
{
    /// <summary>
    /// Second page of the account-connection dialog: once the user has authorized the request token,
    /// "continue" finishes the Dropbox sign-in and adds the account.
    /// </summary>
    public class AuthenticationPageModel : DialogPageModel
    {
        public const string CommandContinue = "continue";
        public const string CommandCancel = "cancel";

        private OAuthToken _requestToken;

        private ISettingsManager _settings;
        private IMessenger _messenger;

        public AuthenticationPageModel()
        {
            // In the designer nothing is resolved, and both service fields stay null.
            if (!ClientEnvironment.IsInDesignMode)
            {
                _settings = IoC.Resolve<ISettingsManager>();
                _messenger = IoC.Resolve<IMessenger>();
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            AddCommand(CommandContinue, DoContinue);
            AddCommand(CommandCancel, () => Navigation.Close());
        }

        private void DoContinue()
        {
            DropboxAccount account;
            try
            {
                // On failure the error is logged and shown, nothing is added, and the page stays
                // as it is.
                account = DropboxAccount.FinishGetAccessToken(_requestToken);
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error(ex);
                PDMessageBox.Error("Error", "Unknown error occurred while adding dropbox account.");
                return;
            }

            // The account is stored and announced only after a successful exchange.
            _settings.Get<AppSettings.Accounts>().ConnectedAccounts.Add(account);
            _messenger.Publish("settings.accountschanged");

            // Moves to the next page, or closes the dialog when this is the last page.
            Navigation.GoForward(null);
        }

        protected internal override void OnNavigatedTo(NavigationContext context)
        {
            // The opener must supply the token under "requestToken". DoContinue uses whatever is
            // stored here.
            _requestToken = (OAuthToken)context.Options["requestToken"];
        }
    }
}
