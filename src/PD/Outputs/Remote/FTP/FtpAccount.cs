/*
 * Stores an FTP account by its user name. The constructor gives each new instance a fresh Guid Id
 * and sets its provider to Ftp.
 */
using System;
using PD.Core.PDSettings.Accounts;

namespace PD.Outputs.Remote.FTP
{
    /// <summary>
    /// A connected FTP account.
    /// </summary>
    [Serializable]
    public class FtpAccount : IAccount
    {
        public FtpAccount()
        {
            Id = Guid.NewGuid();
            AccountProvider = AccountProvider.Ftp;
        }

        public Guid Id { get; set; }

        public AccountProvider AccountProvider { get; set; }

        public string UserName { get; set; }
    }
}
