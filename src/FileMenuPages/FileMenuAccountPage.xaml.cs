/*
 * Shows the account and license pane of the file menu. Its view model lists connected accounts
 * from settings as AccountModel items and rebuilds that list whenever "settings.accountschanged"
 * is published, including the publish it sends itself after a removal. On each visit it copies the
 * license service's state into named values: key, mail, expiration text, and an expiring-soon flag
 * with the days left. Commands open the activation or account-connect dialogs, remove the license
 * after a confirmation, or hand a link or mail address to the operating system. Services are
 * resolved only outside design mode.
 */
namespace ProcessDocumentor.Metro.FileMenuPages
{
    #region Using

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Linq;

    using Bobasoft;
    using Bobasoft.Presentation;
    using Bobasoft.Presentation.MVVM;

    using PD.Core;
    using PD.Core.DialogService;
    using PD.Core.Messaging;
    using PD.Core.PDSettings.Accounts;
    using PD.Core.PDSettings;
    using static PD.Core.PDSettings.AppSettings;
    using PD.Core.Services;

    using ProcessDocumentor.Metro.Models;

    #endregion

    public class FileMenuAccountPageViewModel : PageModel
    {
        #region Constants

        /// <summary>
        /// Keys for values written with SetValue in OnNavigatedTo and read back through Values, as
        /// in DoRequestAssistance.
        /// </summary>
        public const string ValueIsExpering = "license.isexparing";
        public const string ValueExpireAt = "license.expireat";
        public const string ValueLicKey = "license.key";
        public const string ValueLicMail = "license.email";
        public const string ValueLicExpiration = "license.expiration.date";
        public const string CommandLicenseRequestAssistance = "license.request.assistance";
        public const string CommandLicenseActivate = "license.activate";
        public const string CommandLicenseUninstall = "license.uninstall";
        public const string CommandAdd = "account.add";
        public const string CommandRemove = "account.remove";
        public const string CommandAbout = "about";

        #endregion

        #region Members

        private ObservableCollection<AccountModel> _accounts;
        private LicenseState _licenseState;

        private IDialogService _dialogService;

        private IMessenger _messenger;

        private ISettingsManager _settings;

        private ILicenseService _licenseService;

        #endregion

        #region Initialization

        public FileMenuAccountPageViewModel()
        {
            // The collection is created even in design mode, so bindings always have a list; the
            // services are resolved only at run time and stay null in the designer.
            this.Accounts = new ObservableCollection<AccountModel>();

            if (!ClientEnvironment.IsInDesignMode)
            {
                this._dialogService = IoC.Resolve<IDialogService>();
                this._settings = IoC.Resolve<ISettingsManager>();
                this._messenger = IoC.Resolve<IMessenger>();
                this._licenseService = IoC.Resolve<ILicenseService>();
            }
        }

        #endregion

        #region Properties

        public ObservableCollection<AccountModel> Accounts
        {
            get
            {
                return this._accounts;
            }
            set
            {
                this.SetProperty(ref this._accounts, value, "Accounts");
            }
        }

        public LicenseState LicenseState
        {
            get
            {
                return _licenseState;
            }

            set
            {
                this.SetProperty(ref this._licenseState, value, "LicenseState");
            }
        }

        #endregion

        protected override void Initialize()
        {
            this.InitializeCommands();

            // Subscribes before the first load, so later changes to the account list in settings
            // also rebuild Accounts.
            this._messenger.Subscribe(this, "settings.accountschanged", this.ReloadAccounts);

            this.ReloadAccounts();
        }

        /// <summary>
        /// Runs on every visit, because the file menu keeps this pane cached, so the license data
        /// is read fresh each time.
        /// </summary>
        public override void OnNavigatedTo()
        {
            // update license state

            this.LicenseState = this._licenseService.State;

            // Reset first, so a warning set on an earlier visit does not stay once the license is
            // no longer close to expiry.
            this.SetValue(ValueIsExpering, false);

            switch (this._licenseService.State)
            {
                case LicenseState.Valid:
                    {
                        this.SetValue(ValueLicKey, this._licenseService.LicenseKey);
                        this.SetValue(ValueLicMail, this._licenseService.LicenseMail);

                        // DateTime.MaxValue marks a license with no end date, shown as "Never" in
                        // place of a date.
                        if (this._licenseService.License.ExpirationDate == DateTime.MaxValue)
                        {
                            this.SetValue(ValueLicExpiration, "Never");
                        }
                        else
                        {
                            this.SetValue(ValueLicExpiration, this._licenseService.License.ExpirationDate.ToShortDateString());
                        }

                        // Item2 is used as the end of the license period. If the end lies within
                        // the notification period, for example 3.6 days ahead, the flag becomes
                        // true and ValueExpireAt becomes 4 after rounding.
                        var timeFrame = this._licenseService.GetLicenseTimeFrame();

                        if ((timeFrame.Item2 - DateTime.Now) < UIConstants.NotificationBeforeExpirationPeriod)
                        {
                            this.SetValue(ValueIsExpering, true);
                            this.SetValue(ValueExpireAt, Math.Round((timeFrame.Item2 - DateTime.Now).TotalDays, 0));
                        }
                    }
                    break;
                // A temporary license sets only the expiry warning; key, mail and expiration date
                // are not written, so they keep any earlier values. States other than these two
                // set nothing beyond the reset flag.
                case LicenseState.TempValid:
                    {
                        var timeFrame = this._licenseService.GetLicenseTimeFrame();

                        if ((timeFrame.Item2 - DateTime.Now) < UIConstants.NotificationBeforeExpirationPeriod)
                        {
                            this.SetValue(ValueIsExpering, true);
                            this.SetValue(ValueExpireAt, Math.Round((timeFrame.Item2 - DateTime.Now).TotalDays, 0));
                        }
                    }
                    break;
            }

        }

        #region Private Methods

        private void ReloadAccounts()
        {
            // A missing list is replaced by an empty one on the settings object itself, so later
            // code such as DoRemove finds a list to search.
            var settings = this._settings.Get<Accounts>();
            if (settings.ConnectedAccounts == null)
            {
                settings.ConnectedAccounts = new List<IAccount>();
            }

            // The list is cleared and refilled from settings, so it always mirrors the stored
            // accounts in their stored order.
            this.Accounts.Clear();
            foreach (var a in settings.ConnectedAccounts)
            {
                this.Accounts.Add(ModelMapper.Map(a));
            }
        }

        private void InitializeCommands()
        {
            // Add receives a provider key string from the command parameter; Remove receives the
            // AccountModel to drop.
            this.AddCommand<string>(CommandAdd, this.AddAccount);
            this.AddCommand<AccountModel>(CommandRemove, this.DoRemove);
            this.AddCommand(CommandAbout, () => OSHelper.OpenUri(new Uri("http://www.vendor.example")));
            this.AddCommand(CommandLicenseActivate, DoActivate);
            this.AddCommand(CommandLicenseRequestAssistance, DoRequestAssistance);
            this.AddCommand(CommandLicenseUninstall, DoLicenseUninstall); 
        }

        private void DoLicenseUninstall()
        {
            // The license is removed only after a Yes answer, and the user is then told to
            // restart.
            if (MessageBox.Show("Are you sure you want to remove license from your system?", "ValteVik", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
            {
                this._licenseService.Uninstall();
                MessageBox.Show("Please restart the application to continue.", "ValteVik - license was successfully uninstalled.", MessageBoxButton.OK);
            }
        }

        private void DoActivate()
        {
            var licenseState = this._licenseService.State;

            // A temporary license is handed to the activation dialog as ExceededTrial; every other
            // state is passed unchanged.
            if (licenseState == LicenseState.TempValid)
            {
                licenseState = LicenseState.ExceededTrial;
            }

            var dialog = this._dialogService.GetDialog("activation");

            dialog.OpenModal(new NavigationContext(new
                                                   {
                                                       LicenseState = licenseState
                                                   }));
        }

        private void DoRequestAssistance()
        {
            // Key and mail come from the values set in OnNavigatedTo, which writes them only for a
            // valid license.
            string resource = string.Format("mailto:contact@vendor.example?subject=Support_Request {0}&body=key: {0},mail: {1}",
                this.Values[FileMenuAccountPageViewModel.ValueLicKey].Value,
                this.Values[FileMenuAccountPageViewModel.ValueLicMail].Value
            );

            OSHelper.OpenMail(resource);
        }

        private void DoRemove(AccountModel model)
        {
            // The item leaves the shown list at once; if an account with the same Id is in
            // settings, it is removed there too, and the publish makes ReloadAccounts rebuild the
            // list from settings. Writing settings to storage is left to ISettingsManager.Save,
            // which the file menu calls when it is left.
            this.Accounts.Remove(model);

            var settings = this._settings.Get<Accounts>();

            var account = settings.ConnectedAccounts.FirstOrDefault(a => a.Id.Equals(model.Id));

            if (account != null)
            {
                settings.ConnectedAccounts.Remove(account);
                this._messenger.Publish("settings.accountschanged");
            }
        }

        private void AddFtp()
        {
            // Each Add method opens the account-connect dialog with an anonymous options object
            // whose Provider tells the dialog which kind of account to connect.
            this.OpenDialog(new { Provider = AccountProvider.Ftp });
        }

        private void AddWebDav()
        {
            this.OpenDialog(new { Provider = AccountProvider.WebDav });
        }

        private void AddDropbox()
        {
            this.OpenDialog(new { Provider = AccountProvider.Dropbox });
        }

        private void AddEasyDITA()
        {
            this.OpenDialog(new { Provider = AccountProvider.EasyDITA });
        }

        private void AddConfluence()
        {
            this.OpenDialog(new { Provider = AccountProvider.Confluence });
        }

        private void AddAccount(string account)
        {
            // The key match is case-sensitive, so "easyDITA" opens the dialog but "EasyDITA" falls
            // through to default and opens nothing.
            switch (account)
            {
                case "dropbox":
                    this.AddDropbox();
                    break;
                case "easyDITA":
                    this.AddEasyDITA();
                    break;
                case "confluence":
                    this.AddConfluence();
                    break;
                case "ftp":
                case "webdav":
                default:
                    break;
            }
        }

        protected void OpenDialog(object options)
        {
            // The dialog opens modally, with the options object wrapped in a NavigationContext.
            this._dialogService.GetDialog("accountconnect").OpenModal(new NavigationContext(options));
        }

        #endregion
    }

    /// <summary>
    /// Interaction logic for FileMenuAccountPage.xaml
    /// </summary>
    public partial class FileMenuAccountPage : PageBase
    {
        public FileMenuAccountPage()
        {
            this.InitializeComponent();

            // Set after InitializeComponent; Initialize and OnNavigatedTo are then driven by the
            // file menu's frame handlers and base page logic.
            this.Model = new FileMenuAccountPageViewModel();
        }
    }
}
