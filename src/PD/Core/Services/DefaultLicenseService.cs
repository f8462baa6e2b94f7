using System;
using PD.Core.PDSettings;

namespace PD.Core.Services
{
    /// <summary>
    /// The trial runs for TrialPeriod from AppSettings.License.TrialPeriodStart. A licence comes only
    /// from the licence server's activation, so without one the key, mail and licence stay empty.
    /// </summary>
    public class DefaultLicenseService : ILicenseService
    {
        public static readonly TimeSpan TrialPeriod = TimeSpan.FromDays(14);

        private readonly ISettingsManager _settings;

        public DefaultLicenseService(ISettingsManager settings)
        {
            _settings = settings;
        }

        public LicenseState State
        {
            get
            {
                if (!UsedTrial)
                    return LicenseState.Unlicensed;
                return DateTime.Now < GetLicenseTimeFrame().Item2 ? LicenseState.TempValid : LicenseState.TrialEnded;
            }
        }

        public bool UsedTrial
        {
            get { return TrialStart.HasValue; }
        }

        public string LicenseKey
        {
            get { return null; }
        }

        public string LicenseMail
        {
            get { return null; }
        }

        public LicenseInfo License
        {
            get { return null; }
        }

        /// <summary>
        /// The trial's period; before the trial starts, the period it would have if started now.
        /// </summary>
        public Tuple<DateTime, DateTime> GetLicenseTimeFrame()
        {
            var start = TrialStart ?? DateTime.Now;
            return Tuple.Create(start, start + TrialPeriod);
        }

        public bool Activate(string email, string key, out ActivationStatus status)
        {
            return Activate(email, key, null, out status);
        }

        public bool Activate(string email, string key, string code, out ActivationStatus status)
        {
            status = String.IsNullOrWhiteSpace(email) || String.IsNullOrWhiteSpace(key)
                ? ActivationStatus.FailedEmailOrKeyIsNull
                : LicenseServer.Activate(email, key, code);
            return status == ActivationStatus.Success;
        }

        /// <summary>
        /// Nothing is stored for a licence on this machine, so there is nothing to remove.
        /// </summary>
        public void Uninstall()
        {
        }

        private DateTime? TrialStart
        {
            get { return _settings.Get<AppSettings.License>().TrialPeriodStart; }
        }
    }
}
