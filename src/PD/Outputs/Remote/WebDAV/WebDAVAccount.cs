/*
 * Stores a WebDAV account by its user name. The constructor gives each new instance a fresh Guid
 * Id and sets its provider to WebDav.
 */
using System;
using PD.Core.PDSettings.Accounts;

namespace PD.Outputs.Remote.WebDAV
{
    /// <summary>
    /// A connected WebDAV account.
    /// </summary>
    [Serializable]
    public class WebDAVAccount : IAccount
    {
        public WebDAVAccount()
        {
            Id = Guid.NewGuid();
            AccountProvider = AccountProvider.WebDav;
        }

        public Guid Id { get; set; }

        public AccountProvider AccountProvider { get; set; }

        public string UserName { get; set; }
    }
}
