// Stand-in for the Spring.Social OAuth client library: the OAuth 1.0 token the Dropbox sign-in
// hands from its request step to its access step.
namespace Spring.Social.OAuth1
{
    public class OAuthToken
    {
        public OAuthToken(string value, string secret)
        {
            Value = value;
            Secret = secret;
        }

        public string Value { get; private set; }

        public string Secret { get; private set; }
    }
}
