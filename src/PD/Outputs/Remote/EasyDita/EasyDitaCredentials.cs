/*
 * Holds the login, password and server address that an IEasyDitaProvider receives through
 * WithCredentials; all three are set only by the constructor.
 */
namespace PD.Outputs.Remote.EasyDita
{
    public class EasyDitaCredentials
    {
        public EasyDitaCredentials(string login, string password, string hostName)
        {
            Login = login;
            Password = password;
            HostName = hostName;
        }

        public string Login { get; private set; }

        public string Password { get; private set; }

        public string HostName { get; private set; }
    }
}
