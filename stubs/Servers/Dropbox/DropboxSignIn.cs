// Stand-in for Dropbox's OAuth 1.0 sign-in server (request token, user authorization, access token).
// Tokens are issued locally; an access token is given only for a request token issued here, once.
using System;
using System.Collections.Concurrent;
using Spring.Social.OAuth1;

namespace PD.Outputs.Remote.Dropbox
{
    internal static class DropboxSignIn
    {
        private static readonly ConcurrentDictionary<string, string> _requestTokens = new ConcurrentDictionary<string, string>();

        public static OAuthToken GetRequestToken()
        {
            var token = NewToken();
            _requestTokens[token.Value] = token.Secret;
            return token;
        }

        public static OAuthToken GetAccessToken(OAuthToken requestToken)
        {
            string secret;
            if (requestToken == null || !_requestTokens.TryRemove(requestToken.Value, out secret) || secret != requestToken.Secret)
                throw new InvalidOperationException("The request token was not issued or was already used.");
            return NewToken();
        }

        private static OAuthToken NewToken()
        {
            return new OAuthToken(Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N"));
        }
    }
}
