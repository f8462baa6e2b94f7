using System;

namespace PD.Core.PDSettings.Accounts
{
    public enum AccountProvider
    {
        Ftp,
        WebDav,
        Dropbox,
        EasyDita,
        EasyDITA = EasyDita,
        Confluence
    }

    /// <summary>
    /// A connected publishing account, stored in AppSettings.Accounts.
    /// </summary>
    public interface IAccount
    {
        Guid Id { get; }
        AccountProvider AccountProvider { get; }
    }
}
