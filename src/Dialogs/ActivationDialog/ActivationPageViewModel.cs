/*
 * Drives license activation: the user can activate with an email, a key and an optional code,
 * start or continue a trial, or go on through the upgrade command. A successful activation, the
 * trial and the upgrade all end in OpenApplication, which closes the dialog and shows a MainWindow
 * if none is the application's main window yet. LicenseState starts as the license service's state
 * in Initialize and is replaced by the caller's "licenseState" option in OnNavigatedTo.
 */
using PD.Core.DialogService;
using PD.Core.PDSettings;
using static PD.Core.PDSettings.AppSettings;
using PD.Core.Services;
using ProcessDocumentor.Metro.DialogService;
using System;
using System.Windows;
using Bobasoft;
using Bobasoft.Presentation;

namespace ProcessDocumentor.Metro.Dialogs.ActivationDialog
{
  public class ActivationPageViewModel : DialogPageModel
  {
    public enum ActivationMode
    {
      Internet,
      Email
    }

    /// <summary>
    /// Keys of the three input values that DoActivate reads with GetValue.
    /// </summary>
    private const string ValueActivationEmail = "activation.email";
    private const string ValueActivationKey = "activation.key";
    private const string ValueActivationCode = "activation.code";

    private const string CommandActivate = "activation.activate";
    private const string CommandTry = "activation.try";
    private const string CommandUpgrage = "activation.upgrade";

    private ActivationMode _mode;
    private LicenseState _licenseState;

    private readonly ILicenseService _licenseService;
    private ISettingsManager _settings;

    /// <summary>
    /// Outside design mode both services come from the IoC container; in the designer they stay
    /// null.
    /// </summary>
    public ActivationPageViewModel()
    {
      if (!ClientEnvironment.IsInDesignMode)
      {
        _settings = IoC.Resolve<ISettingsManager>();
        _licenseService = IoC.Resolve<ILicenseService>();
      }
    }

    public ActivationMode Mode
    {
      get
      {
        return _mode;
      }
      set
      {
        SetProperty(ref _mode, value, () => Mode);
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
        SetProperty(ref _licenseState, value, () => LicenseState);
      }
    }

    protected override void Initialize()
    {
      base.Initialize();

      // This is the state before navigation. OnNavigatedTo overwrites it with the caller's "licenseState"
      // option.
      LicenseState = _licenseService.State;

      this.NewOrClearValue(ValueActivationCode);
      this.NewOrClearValue(ValueActivationEmail);
      this.NewOrClearValue(ValueActivationKey);

      AddCommand(CommandActivate, DoActivate);
      AddCommand(CommandUpgrage, DoUpgrade);
      // The try command gets two flags read from the license service when Initialize runs: the
      // trial has not ended, and no trial has been used yet; this class does not recompute them
      // later.
      AddCommand(CommandTry, DoTry, (_licenseService.State != LicenseState.TrialEnded), !_licenseService.UsedTrial);
    }

    private void DoTry()
    {
      // The trial start is stamped and saved only when none is recorded, so trying again keeps the
      // first start date.
      var settings = _settings.Get<License>();
      if (settings.TrialPeriodStart == null)
      {
        settings.TrialPeriodStart = DateTime.Now;
        _settings.Save();
      }

      OpenApplication();
    }

    private void DoActivate()
    {
      // Each input is trimmed; a missing value stays null, and a blank one becomes empty, which
      // the checks below treat alike.
      string email = GetValue<string>(ValueActivationEmail) != null ? GetValue<string>(ValueActivationEmail).Trim() : null;
      string key = GetValue<string>(ValueActivationKey)!= null ? GetValue<string>(ValueActivationKey).Trim() : null;
      string code = GetValue<string>(ValueActivationCode)!= null ? GetValue<string>(ValueActivationCode).Trim() : null;

      // Email and key are required; when either is blank, the email-key error is shown without
      // calling the license service.
      if (String.IsNullOrWhiteSpace(email) || String.IsNullOrWhiteSpace(key))
      {
        ShowErrorMessage(ActivationStatus.FailedEmailKeyComboIncorrect);
        return;
      }

      ActivationStatus result;
      // A blank code selects the two-argument overload, so a code made only of spaces counts as no
      // code.
      if (String.IsNullOrWhiteSpace(code))
      {
        _licenseService.Activate(email, key, out result);
      }
      else
      {
        _licenseService.Activate(email, key, code, out result);
      }

      // Any status but Success shows its message and leaves the dialog open; on success the user
      // is told to restart and the application window is opened.
      if (result != ActivationStatus.Success)
      {
        ShowErrorMessage(result);
        return;
      }
      MessageBox.Show("Product is activated. Please restart the program.", "Activation", MessageBoxButton.OK);
      OpenApplication();
    }

    /// <summary>
    /// Maps each status to a message box text; Failed and any status not listed both give "Unknown
    /// error.".
    /// </summary>
    private void ShowErrorMessage(ActivationStatus status)
    {
      string message;
      switch (status)
      {
        case ActivationStatus.FailedNoConnection:
          message = @"Server failed during activation process.";
          break;

        case ActivationStatus.FailedExpiredActivationPeriod:
          message = @"Activation period for the license expired.";
          break;

        case ActivationStatus.FailedExceedMaxActivations:
          message = @"You cannot activate the license more, exceeded the number of max activations.";
          break;

        case ActivationStatus.FailedKeyDoesntExist:
          message = @"The key you've entered is not registered in our DB.";
          break;

        case ActivationStatus.FailedEmailDoesntExist:
          message = @"No customer found with such email.";
          break;

        case ActivationStatus.FailedEmailOrKeyIsNull:
          message = @"Bad email details.";
          break;

        case ActivationStatus.FailedServicesDown:
          message = @"Server failed during activation process - connection issue.";
          break;

        case ActivationStatus.FailedEmailKeyComboIncorrect:
          message = @"The email-key combination is incorrect.";
          break;

        case ActivationStatus.FailedEmailKeyCodeComboIncorrect:
          message = @"The email-key-code combination is incorrect.";
          break;

        case ActivationStatus.FailedExpirationDateIllegalVersion:
          message = @"You need to upgrade the license. Go to http://shop.example/buy for more information.";
          break;
        
        case ActivationStatus.Failed:
          message = @"Unknown error.";
          break;

        default:
          message = @"Unknown error.";
          break;

      }

      MessageBox.Show(message, "The activation was not successful.");
    }

    /// <summary>
    /// Upgrading only opens the application; unlike the trial, it records no start date.
    /// </summary>
    private void DoUpgrade()
    {
      OpenApplication();
    }

    /// <summary>
    /// A new window is made the main window before the dialog closes, so a later call finds it and
    /// only closes the dialog.
    /// </summary>
    protected void OpenApplication()
    {
      // if the MainWindow already exists - just close the dialog
      if (Application.Current.MainWindow is MainWindow)
      {
        Navigation.Close();
        return;
      }

      var window = new MainWindow();
      Application.Current.MainWindow = window;
      Navigation.Close();
      window.Show();
    }

    protected internal override void OnNavigatedTo(NavigationContext context)
    {
      base.OnNavigatedTo(context);
      // The caller must pass "licenseState" as a LicenseState (a Holder<LicenseState> answers that
      // key too). If it is missing or of another type, this throws.
      LicenseState = (LicenseState)context.Options["licenseState"];
    }
  }
}
