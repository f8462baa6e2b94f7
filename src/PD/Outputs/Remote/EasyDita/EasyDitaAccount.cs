using System;
using PD.Core.PDSettings.Accounts;

namespace PD.Outputs.Remote.EasyDita
{
    /// <summary>
    /// A connected easyDITA server account.
    /// </summary>
    [Serializable]
    public class EasyDitaAccount : IAccount
    {
        public EasyDitaAccount()
        {
            Id = Guid.NewGuid();
            AccountProvider = AccountProvider.EasyDita;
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
