using System;

namespace PD.Core.Services
{
    /// <summary>
    /// Licence and trial state of this installation.
    /// </summary>
    public interface ILicenseService
    {
        LicenseState State { get; }

        bool UsedTrial { get; }

        string LicenseKey { get; }

        string LicenseMail { get; }

        LicenseInfo License { get; }

        /// <summary>
        /// Start and end of the current licence or trial period.
        /// </summary>
        Tuple<DateTime, DateTime> GetLicenseTimeFrame();

        bool Activate(string email, string key, out ActivationStatus status);

        bool Activate(string email, string key, string code, out ActivationStatus status);

        void Uninstall();
    }

    public enum LicenseState
    {
        /// <summary>
        /// No licence and no trial started yet.
        /// </summary>
        Unlicensed,
        Valid,
        Licensed = Valid,
        TempValid,
        Trial = TempValid,
        TrialEnded,
        ExceededTrial,
        Expired = TrialEnded
    }

    public enum ActivationStatus
    {
        Success,
        Failed,
        FailedNoConnection,
        FailedExpiredActivationPeriod,
        FailedExceedMaxActivations,
        FailedKeyDoesntExist,
        FailedEmailDoesntExist,
        FailedEmailOrKeyIsNull,
        FailedServicesDown,
        FailedEmailKeyComboIncorrect,
        FailedEmailKeyCodeComboIncorrect,
        FailedExpirationDateIllegalVersion
    }

    /// <summary>
    /// An activated licence as the licence server describes it.
    /// </summary>
    public class LicenseInfo
    {
        public DateTime ExpirationDate { get; set; }
    }
}
