/*
 * Holds account data in bindable form. AccountModel describes one stored account: its id,
 * provider, display name, user name and an info text. AccountOptionsModel is a base type whose
 * nested classes hold the connection settings for each kind of account. Every property setter in
 * these classes goes through SetProperty from ObservableObject.
 */
using System;
using Bobasoft;
using PD.Core.Extenstions;
using PD.Core.PDSettings.Accounts;

namespace ProcessDocumentor.Metro.Models
{
    public class AccountModel : ObservableObject
    {
        private Guid _id;
        private AccountProvider _provider;
        private string _name;
        private string _userName;
        private string _info;

        /// <summary>
        /// Leaves every field at its default: Guid.Empty for the id, the provider enum's default
        /// value, and null for all strings.
        /// </summary>
        public AccountModel()
        { }

        /// <summary>
        /// Writes the fields directly rather than through the property setters, so SetProperty is
        /// not called during construction. Info is not taken as a parameter and stays null.
        /// </summary>
        public AccountModel(Guid id, AccountProvider provider, string name, string userName)
        {
            _id = id;
            _provider = provider;
            _name = name;
            _userName = userName;
        }

        public Guid Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        public AccountProvider Provider
        {
            get { return _provider; }
            set { SetProperty(ref _provider, value); }
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public string UserName
        {
            get { return _userName; }
            set { SetProperty(ref _userName, value); }
        }

        public string Info
        {
            get { return _info; }
            set { SetProperty(ref _info, value); }
        }
    }

    /// <summary>
    /// The base class declares no members of its own. Three of the nested classes derive from it
    /// and add their own settings.
    /// </summary>
    public class AccountOptionsModel : ObservableObject
    {
        /// <summary>
        /// Login, Password and HostName are plain string properties with no validation, and all are
        /// null until set.
        /// </summary>
        public class Confluence : AccountOptionsModel
        {
            private string _login;
            private string _password;
            private string _hostName;

            public string Login
            {
                get { return _login; }
                set { SetProperty(ref _login, value); }
            }
            public string Password
            {
                get { return _password; }
                set { SetProperty(ref _password, value); }
            }
            public string HostName
            {
                get { return _hostName; }
                set { SetProperty(ref _hostName, value); }
            }
        }

        /// <summary>
        /// Declares the same three properties as the previous nested class, but separately rather
        /// than shared through the base.
        /// </summary>
        public class EasyDita : AccountOptionsModel
        {
            private string _login;
            private string _password;
            private string _hostName;

            public string Login
            {
                get { return _login; }
                set { SetProperty(ref _login, value); }
            }

            public string Password
            {
                get { return _password; }
                set { SetProperty(ref _password, value); }
            }

            public string HostName
            {
                get { return _hostName; }
                set { SetProperty(ref _hostName, value); }
            }
        }

        /// <summary>
        /// Derives from ObservableObject directly, not from AccountOptionsModel, so an instance
        /// cannot be used where an AccountOptionsModel is expected. Its five string settings are
        /// all null until set.
        /// </summary>
        public class Ftp : ObservableObject
        {
            private string _login;
            private string _password;
            private string _publicFormat;
            private string _baseDir;
            private string _server;

            public string Login
            {
                get { return _login; }
                set { SetProperty(ref _login, value); }
            }

            public string Password
            {
                get { return _password; }
                set { SetProperty(ref _password, value); }
            }

            public string PublicFormat
            {
                get { return _publicFormat; }
                set { SetProperty(ref _publicFormat, value); }
            }
            public string BaseDir
            {
                get { return _baseDir; }
                set { SetProperty(ref _baseDir, value); }
            }
            public string Server
            {
                get { return _server; }
                set { SetProperty(ref _server, value); }
            }
        }

        /// <summary>
        /// Holds a single Path setting, which is null until set.
        /// </summary>
        public class Dropbox : AccountOptionsModel
        {
            private string _path;
            public string Path
            {
                get { return _path; }
                set { SetProperty(ref _path, value); }
            }
        }
    }
}
