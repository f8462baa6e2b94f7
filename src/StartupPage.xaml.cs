/*
 * Backs the startup page, whose view model exposes licence status and named commands to start from
 * a blank document, the help file, the file menu's Open page or a leftover backup. A document is
 * handed over with a doopen message. When DocumentOpenedMessage arrives, the model publishes
 * navigation to the main page and unsubscribes itself from the messenger. Services are resolved
 * only outside the designer, so at design time the fields stay null. Initialize and OnNavigatedTo
 * both refresh the licence values, and OnNavigatedTo also offers the backup file once and then
 * clears it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

using Bobasoft;
using Bobasoft.Presentation;
using Bobasoft.Presentation.MVVM;

using PD.Common.Logging;
using PD.Core.DialogService;
using PD.Core.Messaging;
using PD.Core.Models;
using PD.Core.PDSettings;
using PD.Core.PDSettings.Models;
using PD.Core.Services;
using PD.Core.StorageProvider;

using static ProcessDocumentor.Metro.Messages.Document;
using static ProcessDocumentor.Metro.Messages.UI;
using static ProcessDocumentor.Metro.Messages.UINavigation;
using ProcessDocumentor.Metro.Properties;

namespace ProcessDocumentor.Metro
{
    /// <summary>
    /// Interaction logic for StartupPage.xaml
    /// </summary>
    public partial class StartupPage : PageBase
    {
        public StartupPage()
        {
            InitializeComponent();
            Model = new StartupPageViewModel();
        }
    }

    public class StartupPageViewModel : PageModel
    {
        /// <summary>
        /// These are keys for values the page binds to through SetValue. The expire value is
        /// written only when the expiring flag is set to true.
        /// </summary>
        public const string ValueIsExpering = "license.isexparing";
        public const string ValueExpireAt = "license.expireat";

        public const string CommandLicenseActivate = "license.activate";
        public const string CommandCreateDocumentBlank = "document.createblank";
        public const string CommandDocumentWelcome = "document.welcome";
        public const string CommandOpenDocument = "document.open";
        private LicenseState _licenseState;
        private IMessenger _messenger;
        private ILicenseService _licenseService;
        private IDialogService _dialogService;

        public StartupPageViewModel()
        {
            if (!ClientEnvironment.IsInDesignMode)
            {
                _messenger = IoC.Resolve<IMessenger>();
                _licenseService = IoC.Resolve<ILicenseService>();
                _dialogService = IoC.Resolve<IDialogService>();
            }
        }

        public LicenseState LicenseState
        {
            get { return _licenseState; }
            set { SetProperty(ref _licenseState, value, "LicenseState"); }
        }

        protected override void Initialize()
        {
            InitializeCommands();
            // The handler publishes navigation to the main page and then unsubscribes this model
            // from the messenger.
            _messenger.Subscribe<DocumentOpenedMessage>(this, "msg.ui.documentopened", OnDocumentOpened);

            RefreshLicenseInfo();

            AddCommand(CommandLicenseActivate, DoActivate);
        }

        private void RefreshLicenseInfo()
        {
            // The flag is reset first, so a licensed state or a distant end date clears a warning
            // set on an earlier visit. Only the trial and expired states check the date.
            LicenseState = _licenseService.State;
            SetValue(ValueIsExpering, false);
            switch (_licenseService.State)
            {
                case LicenseState.Trial:
                case LicenseState.Expired:
                    Tuple<DateTime, DateTime> timeFrame = _licenseService.GetLicenseTimeFrame();
                    // Item2 is used as the end of the licence period. Example: with 3.6 days left
                    // and a longer notification period, the flag is set and Math.Round(3.6, 0) = 4
                    // is stored. Halves round to even, so 2.5 gives 2, and an end date already
                    // past gives a negative count.
                    if (timeFrame.Item2 - DateTime.Now < UIConstants.NotificationBeforeExpirationPeriod)
                    {
                        SetValue(ValueIsExpering, true);
                        SetValue(ValueExpireAt, Math.Round((timeFrame.Item2 - DateTime.Now).TotalDays, 0));
                    }
                    break;
            }
        }

        private void OnDocumentOpened(DocumentOpenedMessage e)
        {
            // Navigation is published before unsubscribing, so the startup page hands over to the
            // main page only once a document has actually opened.
            _messenger.Publish("msg.uinav.gotomainpage", new GoToMainPageMessage());
            _messenger.Unsubscribe(this);
        }

        private void InitializeCommands()
        {
            AddCommand(CommandCreateDocumentBlank, CreateBlankDocument);
            AddCommand(CommandOpenDocument, OpenDocument);
            AddCommand(CommandDocumentWelcome, CreateWelcomeDocument);
        }

        private void CreateWelcomeDocument()
        {
            Document doc = null;

            // The help file is read on a thread-pool task while the busy state is shown. The
            // variable doc reaches the continuation through the closure, and the continuation runs
            // only after the task ends.
            Task.Factory.StartNew(() =>
            {
                _messenger.Publish("msg.ui.globalbusybegin");
                var provider = IoC.Resolve<IStorageProvider>("fileSystem");
                doc = provider.Read(IoC.Resolve<ISettingsManager>().Get<AppSettings.General>().PathToHelpFile);
                
            })
            .ContinueWith(t =>
            {
                // Runs on the UI thread through the captured context. A read that failed leaves
                // doc null: the busy state ends and the failure is shown.
                if (doc == null)
                {
                    ShowCouldNotOpen();
                    return;
                }
                // Clearing Path detaches the document from the file it was read from.
                doc.Path = String.Empty;

                var openMessage = new DoOpenMessage(DoOpenMessage.OpenMode.Existing)
                {
                    Document = doc
                };
                _messenger.Publish("msg.document.doopen", openMessage);
                _messenger.Publish("msg.ui.globalbusyend");
            },
            TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// The busy state ends before the modal box appears, so the indicator is not left up while
        /// the box waits for the user.
        /// </summary>
        private void ShowCouldNotOpen()
        {
            _messenger.Publish("msg.ui.globalbusyend");
            MessageBox.Show("Error occurred while opening the file. Seems like file is corrupted.", "Error", MessageBoxButton.OK);
        }

        private void OpenDocument()
        {
            // Opening is delegated entirely to the file menu's Open page.
            _messenger.Publish("msg.uinav.gotofilemenu", new GoToFileMenuMessage(FileMenuPageType.Open));
        }

        private void CreateBlankDocument()
        {
            // Builds an in-memory document from default settings with one empty section and
            // publishes it as Existing, just like a loaded document. Its Path is not set here.
            var def = new DefaultDocumentSettings();

            var doc = new Document
            {
                Name = def.DocumentTitle,
                Options = new DocumentOptions
                {
                    AuthorName = def.AuthorName,
                    Description = def.DocumentAbstract,
                    Title = def.DocumentTitle,
                },
                Sections = new Section[] 
                { 
                    new Section 
                    { 
                        Title = "Default Section",
                        Slides = new Slide[0]
                    } 
                }
            };

            var msg = new DoOpenMessage(DoOpenMessage.OpenMode.Existing) { Document = doc };
            _messenger.Publish("msg.document.doopen", msg);
        }

        private void DoActivate()
        {
            // An expired state is passed to the activation dialog as Licensed; every other state
            // is passed as it is.
            LicenseState state = _licenseService.State;
            if (state == LicenseState.Expired)
            {
                state = LicenseState.Licensed;
            }
            var context = _dialogService.GetDialog("activation");
            context.OpenModal(new NavigationContext(new Holder<LicenseState>(state)));
        }


        public override void OnNavigatedTo()
        {
            RefreshLicenseInfo();

            // This runs on every visit, but the finally block in TryReadBackupFile clears the
            // entry, so a backup is offered at most once.
            TryReadBackupFile();
        }

        private void TryReadBackupFile()
        {
            try
            {
                // Returning here still runs the finally block, so the empty name is written back
                // and the settings are saved on every visit.
                if (String.IsNullOrEmpty(Settings.Default.BackupFile))
                {
                    return;
                }
                else
                {
                    // If the named file no longer exists, no prompt is shown and the entry is
                    // still cleared.
                    if (File.Exists(Settings.Default.BackupFile))
                    {
                        if (MessageBox.Show("There is unsaved backup file available. Would you like to load it?", "StepShot", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            Document doc = null;
                            string backupFile = Settings.Default.BackupFile;

                            Task.Factory.StartNew(() =>
                            {
                                _messenger.Publish("msg.ui.globalbusybegin");
                                var provider = IoC.Resolve<IStorageProvider>("fileSystem");
                                doc = provider.Read(backupFile);

                            })
                            .ContinueWith(t =>
                            {
                                if (doc == null)
                                {
                                    ShowCouldNotOpen();
                                    return;
                                }
                                doc.Path = String.Empty;

                                var openMessage = new DoOpenMessage(DoOpenMessage.OpenMode.Existing)
                                {
                                    Document = doc
                                };
                                _messenger.Publish("msg.document.doopen", openMessage);
                                _messenger.Publish("msg.ui.globalbusyend");
                            },
                            TaskScheduler.FromCurrentSynchronizationContext());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only exceptions raised on this thread before the task is scheduled land here. A
                // failing read ends up in the continuation as a null doc.
                SystemLog.Instance.WarnFormat("TryReadBackupFile: Could not load the backed up file");
                SystemLog.Instance.Error(ex);
            }
            finally
            {
                // Cleared whether the user accepts, declines or the read fails. The background
                // read uses the file name taken before it started.
                Settings.Default.BackupFile = String.Empty;
                Settings.Default.Save();
            }
        }
    }
}
