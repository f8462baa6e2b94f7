/*
 * Tests how the license service reports its state from the trial start date and how activation is
 * refused. Each test rebuilds the static IoC container with SetUpApp and loads settings. It then
 * sets AppSettings.License.TrialPeriodStart on the loaded settings before resolving the service,
 * so the service sees the test's date.
 */
using System;
using Bobasoft;
using Bobasoft.Serialization;
using PD.Common.Logging;
using PD.Core.Input;
using PD.Core.Messaging;
using PD.Core.PDSettings;
using PD.Core.Services;
using PD.Core.StorageProvider;
using ProcessDocumentor.Metro;
using ProcessDocumentor.Metro.Helpers;
using Xunit;

namespace StepsToReproduce.Tests
{
    [Collection("IoC")]
    public class LicenseAndAccountsTests
    {
        /// <summary>
        /// No start date means no trial used; 3 days ago is still within the trial and 15 days ago
        /// is past it.
        /// </summary>
        [Theory]
        [InlineData(null, LicenseState.Unlicensed)]
        [InlineData(3, LicenseState.TempValid)]
        [InlineData(15, LicenseState.TrialEnded)]
        public void LicenseStateFollowsTheTrial(int? trialStartedDaysAgo, LicenseState expected)
        {
            SetUpApp();
            IoC.Resolve<ISettingsManager>().Get<AppSettings.License>().TrialPeriodStart =
                trialStartedDaysAgo.HasValue ? DateTime.Now.AddDays(-trialStartedDaysAgo.Value) : (DateTime?)null;

            var license = IoC.Resolve<ILicenseService>();

            Assert.Equal(expected, license.State);
            // UsedTrial follows only whether a start date is set, so it is true for an ended trial
            // too.
            Assert.Equal(trialStartedDaysAgo.HasValue, license.UsedTrial);
            Assert.Null(license.LicenseKey);
        }

        [Theory]
        [InlineData("user@example.com", "KEY-1234", ActivationStatus.FailedNoConnection)]
        [InlineData(" ", "KEY-1234", ActivationStatus.FailedEmailOrKeyIsNull)]
        public void ActivationIsRefused(string email, string key, ActivationStatus expected)
        {
            SetUpApp();
            IoC.Resolve<ISettingsManager>().Get<AppSettings.License>().TrialPeriodStart = null;
            var license = IoC.Resolve<ILicenseService>();

            ActivationStatus status;
            Assert.False(license.Activate(email, key, out status));

            Assert.Equal(expected, status);
            Assert.Equal(LicenseState.Unlicensed, license.State);
        }

        private static void SetUpApp()
        {
            // A new resolver drops registrations left by earlier tests.
            IoC.Initialize(new DependencyResolver());
            IoC.Register<IConverter, CryptoBinaryConverter>(Lifetime.Transient, "cryptobinary");
            IoC.Register<ISettingsManager, ProcessDocumentor.Metro.Services.SettingsManager>();
            // Load runs here, before the test sets the license section, so loading can't overwrite
            // the test's value.
            IoC.Resolve<ISettingsManager>().Load();
            IoC.Register<ILicenseService, DefaultLicenseService>();
        }
    }
}
