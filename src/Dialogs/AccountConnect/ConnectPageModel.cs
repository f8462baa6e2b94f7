/*
 * Collects the details for a new remote account and adds it to the settings, or starts a Dropbox
 * OAuth handshake. OnNavigatedTo reads the "provider" option into the shared context and builds a
 * matching options model, which the view fills in; the page's code-behind copies the password into
 * it. The Done command checks that model, appends an EasyDita or Confluence account to the
 * connected accounts, publishes "settings.accountschanged" and closes the dialog. The Dropbox
 * connect command instead gets a request token and navigates forward with it.
 */
using System;
using Bobasoft;
using Bobasoft.Presentation;
using PD.Core.DialogService;
using PD.Core.Messaging;
using PD.Core.PDSettings;
using PD.Core.PDSettings.Accounts;
using PD.Core.UI;
using PD.Outputs.Remote.Confluence;
using PD.Outputs.Remote.Dropbox;
using PD.Outputs.Remote.EasyDita;
using Spring.Social.OAuth1;
using ProcessDocumentor.Metro.DialogService;
using ProcessDocumentor.Metro.Models;

namespace ProcessDocumentor.Metro.Dialogs.AccountConnect
{
  public class ConnectPageModel : DialogPageModel
  {
    public const string CommandDropboxConnect = "dropbox.connect";
    public const string CommandDropboxCancel = "dropbox.cancel";

    public const string CommandCancel = "cancel";
    public const string CommandDone = "done";

    private AccountOptionsModel _options;

    private PD.Core.PDSettings.ISettingsManager _settings;
    private PD.Core.Messaging.IMessenger _messenger;

    /// <summary>
    /// Outside design mode the settings manager and messenger come from the IoC container; in the
    /// designer both stay null.
    /// </summary>
    public ConnectPageModel()
    {
      if (!ClientEnvironment.IsInDesignMode)
      {
        _settings = IoC.Resolve<ISettingsManager>();
        _messenger = IoC.Resolve<IMessenger>();
      }
    }

    /// <summary>
    /// Hides the base property with a typed view of the same object; the getter throws
    /// InvalidCastException if the base holds another context type.
    /// </summary>
    public new AccountConnectionDialogContext SharedContext
    {
      get { return (AccountConnectionDialogContext)base.SharedContext; }
      set { base.SharedContext = value; }
    }

    public AccountOptionsModel Options
    {
      get
      {
        return _options;
      }
      set
      {
        SetProperty(ref _options, value, () => Options);
      }
    }

    /// <summary>
    /// Cancel and Dropbox cancel both only close the dialog.
    /// </summary>
    protected override void Initialize()
    {
      base.Initialize();

      //after going back to the page we can reinitialize the shared context
      SharedContext = new AccountConnectionDialogContext();

      AddCommand(CommandCancel, () => Navigation.Close());
      AddCommand(CommandDone, DoDone);
      AddCommand(CommandDropboxConnect, DoDropboxConnect);
      AddCommand(CommandDropboxCancel, () => Navigation.Close());
    }

    /// <summary>
    /// Maps the provider to its options model; for a provider not listed here, Options keeps
    /// whatever it held before.
    /// </summary>
    private void InitializeOptions()
    {
      switch (SharedContext.Provider)
      {
        case AccountProvider.EasyDITA:
          Options = new AccountOptionsModel.EasyDita();
          break;
        case AccountProvider.Dropbox:
          Options = new AccountOptionsModel.Dropbox();
          break;
        case AccountProvider.Confluence:
          Options = new AccountOptionsModel.Confluence();
          break;
      }
    }

    /// <summary>
    /// Dropbox accounts are not added here: a Dropbox or any other unlisted provider reaches the
    /// default branch and throws.
    /// </summary>
    private void DoDone()
    {
      switch (SharedContext.Provider)
      {
        case AccountProvider.EasyDITA:
          AddEasyDita(Options as AccountOptionsModel.EasyDita);
          break;

        case AccountProvider.Confluence:
          AddAccount(Options as AccountOptionsModel.Confluence);
          break;

        default:
          throw new InvalidOperationException("Unsupported provider type {0}".With(SharedContext.Provider));
      }
    }

    private void AddAccount(AccountOptionsModel.Confluence options)
    {
      // An empty login, password or host name shows an error and leaves the dialog open without
      // adding anything.
      if (String.IsNullOrEmpty(options.Login) || String.IsNullOrEmpty(options.Password) || String.IsNullOrEmpty(options.HostName))
      {
        PDMessageBox.Error("Need to fill in all fields", "Please fill in all the fields.");
        return;
      }

      // The Uri is built only as a check: the constructor throws on a string that is not an
      // absolute URI, such as a host name without a scheme, which ends in the error below.
      try
      {
        var uri = new Uri(options.HostName);
      }
      catch (Exception)
      {
        PDMessageBox.Error("Invalid Host Name", "Host name should be valid URL (please see example).");
        return;
      }

      var acc = new ConfluenceAccount()
      {
        Login = options.Login,
        Password = options.Password,
        HostName = options.HostName
      };

      // The account is appended to the Accounts section from the settings manager, and the message
      // lets subscribers react to the changed list.
      var settings = _settings.Get<AppSettings.Accounts>();
      settings.ConnectedAccounts.Add(acc);
      _messenger.Publish("settings.accountschanged");

      Navigation.Close();
    }

    /// <summary>
    /// Same checks and steps as the Confluence path, creating an EasyDitaAccount instead.
    /// </summary>
    private void AddEasyDita(AccountOptionsModel.EasyDita options)
    {
      if (String.IsNullOrEmpty(options.Login) || String.IsNullOrEmpty(options.Password) || String.IsNullOrEmpty(options.HostName))
      {
        PDMessageBox.Error("Need to fill in all fields", "Please fill in all the fields.");
        return;
      }

      try
      {
        var uri = new Uri(options.HostName);
      }
      catch (Exception)
      {
        PDMessageBox.Error("Invalid Host Name", "Host name should be valid URL (please see example).");
        return;
      }

      var acc = new EasyDitaAccount()
      {
        Login = options.Login,
        Password = options.Password,
        HostName = options.HostName
      };

      var settings = _settings.Get<AppSettings.Accounts>();
      settings.ConnectedAccounts.Add(acc);
      _messenger.Publish("settings.accountschanged");

      Navigation.Close();
    }

    private void DoDropboxConnect()
    {
      try
      {
        // The request token from the first OAuth 1 step is passed to the next page inside an
        // anonymous object; on any exception a generic error box shows and the dialog stays on
        // this page.
        OAuthToken requestToken = DropboxAccount.StartGetAccessToken();
        Navigation.GoForward(new NavigationContext(new { requestToken }));
      }
      catch (Exception)
      {
        System.Windows.MessageBox.Show("Unknown error occurred while adding dropbox account.", "Error", System.Windows.MessageBoxButton.OK);
      }
    }

    protected internal override void OnNavigatedTo(NavigationContext context)
    {
      // Throws if "provider" is missing or not an AccountProvider; the options model is rebuilt on
      // each call.
      SharedContext.Provider = (AccountProvider)context.Options["provider"];
      InitializeOptions();
    }

  }
}
