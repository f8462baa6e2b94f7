using System;
using PD.Core.PDSettings.Accounts;

namespace PD.Outputs.Remote.Confluence
{
    /// <summary>
    /// A connected Confluence server account.
    /// </summary>
    [Serializable]
    public class ConfluenceAccount : IAccount
    {
        public ConfluenceAccount()
        {
            Id = Guid.NewGuid();
            AccountProvider = AccountProvider.Confluence;
        }

        public Guid Id { get; set; }

        public AccountProvider AccountProvider { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The server's address, an absolute URL.
        /// </summary>
        public string HostName { get; set; }
    }
}
