/*
 * View model for the share dialog page. Initialize creates a fresh ShareDialogContext and
 * registers three commands under the string keys declared below, each of which shows a message
 * box. On navigation, it reads the account passed in the navigation options and copies its
 * provider into the shared context.
 */
using System.Windows;

using Bobasoft;
using PD.Core.DialogService;
using PD.Outputs.Remote.EasyDita;
using ProcessDocumentor.Metro.DialogService;
using ProcessDocumentor.Metro.Models;

namespace ProcessDocumentor.Metro.Dialogs.Share
{
    public class SharePageViewModel : DialogPageModel
    {
        public const string CommandDropboxShare = "dropbox.share";
        public const string CommandFtpShare = "ftp.share";
        public const string CommandWebDavShare = "webdav.share";

        public SharePageViewModel()
        {
        }

        /// <summary>
        /// Typed view of the base SharedContext: the getter casts the stored object, and the setter
        /// stores it unchanged.
        /// </summary>
        public ShareDialogContext SharedContext
        {
            get { return (ShareDialogContext)base.SharedContext; }
            set { base.SharedContext = value; }
        }

        protected override void Initialize()
        {
            base.Initialize();

            this.SharedContext = new ShareDialogContext();
            this.AddCommand(CommandDropboxShare, DoDropboxShare);
            this.AddCommand(CommandFtpShare, DoFtpShare);
            this.AddCommand(CommandWebDavShare, DoWebDavShare);
        }

        private void DoDropboxShare()
        {
            MessageBox.Show("TODO: dropbox share");
        }

        private void DoFtpShare()
        {
            MessageBox.Show("TODO: ftp share");
        }

        private void DoWebDavShare()
        {
            MessageBox.Show("TODO: webdav share");
        }

        protected internal override void OnNavigatedTo(NavigationContext context)
        {
            base.OnNavigatedTo(context);

            // The navigation options must hold an AccountModel under the key "account" for this
            // cast to succeed.
            AccountModel account = (AccountModel)context.Options["account"];
            SharedContext.Provider = account.Provider;
        }
    }
}
