using System;
using PD.Core.PDSettings.Accounts;
using Spring.Social.OAuth1;

namespace PD.Outputs.Remote.Dropbox
{
    /// <summary>
    /// A connected Dropbox account: the OAuth access token its sign-in ended with.
    /// </summary>
    [Serializable]
    public class DropboxAccount : IAccount
    {
        public DropboxAccount()
        {
            Id = Guid.NewGuid();
            AccountProvider = AccountProvider.Dropbox;
        }

        public Guid Id { get; set; }

        public AccountProvider AccountProvider { get; set; }

        public string AccessToken { get; set; }

        public string AccessTokenSecret { get; set; }

        /// <summary>
        /// First step of the sign-in: a request token the user then authorizes.
        /// </summary>
        public static OAuthToken StartGetAccessToken()
        {
            return DropboxSignIn.GetRequestToken();
        }

        /// <summary>
        /// Last step of the sign-in: trades the authorized request token for the account's access token.
        /// </summary>
        public static DropboxAccount FinishGetAccessToken(OAuthToken requestToken)
        {
            var token = DropboxSignIn.GetAccessToken(requestToken);
            return new DropboxAccount { AccessToken = token.Value, AccessTokenSecret = token.Secret };
        }
    }
}
