/*
 * Drives the share tab, where the user picks EasyDITA or Confluence as the target, an account, a
 * template and a destination, then publishes the current document and can copy or open the
 * resulting link. Initialize registers the events and commands, creates one options object per
 * target and calls RefreshShareOptions. That method reloads accounts for the current Option, swaps
 * Options to the matching object, resets Step, rebuilds the templates and decides which publish
 * command is enabled. Browse commands open modal dialogs whose callbacks write the chosen folder
 * or page into Options and re-run CheckCanBePublish. Publish commands run a job asynchronously
 * between global busy messages, and on success move to the Shared step on the UI thread and keep
 * the returned package.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Bobasoft;
using Bobasoft.Presentation;
using Bobasoft.Presentation.MVVM;
using PD.Core;
using PD.Core.DialogService;
using PD.Core.Messaging;
using PD.Core.Models;
using PD.Core.PDSettings;
using PD.Core.PDSettings.Accounts;
using PD.Core.UI;
using PD.Outputs;
using PD.Outputs.Job;
using PD.Outputs.Local;
using PD.Outputs.Remote;
using PD.Outputs.Remote.Confluence;
using PD.Outputs.Remote.EasyDita;
using ProcessDocumentor.Metro.Dialogs.Confluence;
using ProcessDocumentor.Metro.Helpers;
using static ProcessDocumentor.Metro.Messages.UINavigation;
using ProcessDocumentor.Metro.Models;
using static ProcessDocumentor.Metro.Models.FileMenuPublishing;
using static ProcessDocumentor.Metro.PDSettings.UISettings;
using AppSettings = PD.Core.PDSettings.AppSettings;

namespace ProcessDocumentor.Metro.FileMenuPages
{
    /// <summary>
    /// Represents the share tab of the file menu.
    /// </summary>
    public class FileMenuSharePageViewModel : PageModel
    {
        #region Publshing steps

        /// <summary>
        /// Sharing while the user is setting up a publish; Shared after a publish job succeeds.
        /// RefreshShareOptions puts it back to Sharing.
        /// </summary>
        public enum PublishingStep
        {
            Sharing,
            Shared
        }

        #endregion

        #region Sharing options

        /// <summary>
        /// Chooses which options object, account provider, template list and publish command the
        /// page works with.
        /// </summary>
        public enum SharingOption
        {
            EasyDITA,
            Confluence
        }
        #endregion

        #region Values

        /// <summary>
        /// Represents an export template.
        /// </summary>
        private const string ValueExportTemplate = "export.template";
        /// <summary>
        /// Value key under which OnExportOptionsChanged stores the image scale as a whole
        /// percentage.
        /// </summary>
        private const string ValueExportOptionsScale = "export.options.scale";

        #endregion

        #region Events

        /// <summary>
        /// Event names bound to handlers in Initialize: share changes lead to OnShareChanged, and
        /// option changes lead to OnPublishOptionsChanged.
        /// </summary>
        private const string EventShareChanged = "share.changed";
        private const string EventPublishOptionsChanged = "publish.options.changed";
        private const string EventEasyDitaFolderSelected = "easydita.folder.selected";

        private const string EventExportOptionsChanged = "export.options.changed";

        #endregion
        #region Commands

        /// <summary>
        /// Both commands publish a GoToFileMenuMessage, to the Info page and to the Account page.
        /// </summary>
        private string CommandMetadataEdit = "document.metadata.edit";
        private string CommandChangeAccount = "document.changeaccount";
        private const string CommandEasyDitaFolderBrowse = "easydita.folder.browse";
        private const string CommandEasyDitaFolderAssetsBrowse = "easydita.folderassets.browse";

        /// <summary>
        /// Used both to register DoConfluenceBrowse and to look up the dialog that
        /// DoConfluenceBrowse opens.
        /// </summary>
        private const string CommandConflueceBrowse = "confluence.browse";

        private const string CommandPublishEasyDita = "publish.easydita";
        private const string CommandPublishConfluence = "publish.confluence";
        private const string CommandPublishCopy = "publish.copytoclip";
        private const string CommandPublishVisit = "publish.openlink";
        /// <summary>
        /// Bound to CheckCanBePublish, so the view can ask for the publish state to be evaluated
        /// again.
        /// </summary>
        private const string CommandCheckCanBeShared = "check.canbeshared";

        #endregion

        #region Fields

        private SharingOption _option;
        private PublishingStep _step;
        /// <summary>
        /// Holds either _easyDitaOptions or _conflucenOptions, matching Option. Methods cast it to
        /// the type that Option selects.
        /// </summary>
        private FileMenuOptionsModel _options;
        private ObservableCollection<AccountModel> _accounts;
        private ObservableCollection<TemplateInfoModel> _templates;
        private bool _isEnabled;
        private ExportOptionsModel _exportOptions;

        #endregion



        #region Services

        /// <summary>
        /// Created once in Initialize and reused each time EasyDITA is selected, so the path and
        /// assets choices survive a switch to Confluence and back. RefreshShareOptions resets the
        /// account and recent folders.
        /// </summary>
        protected EasyDita _easyDitaOptions;

        /// <summary>
        /// Represents the settings manager service.
        /// </summary>
        private ISettingsManager _settings;

        /// <summary>
        /// Represents the messaging service.
        /// </summary>
        private IMessenger _messenger;

        private IDialogService _dialogService;
        private IEasyDitaProvider _easyDitaProvider;

        /// <summary>
        /// Exporting settings that hold the last template name used for each target.
        /// RefreshTemplates reads them and RememberTemplateSelection writes them.
        /// </summary>
        private Exporting _exportLayoutSettings;

        private IExportManager _exportManager;
        /// <summary>
        /// Package returned by the last successful publish. The copy and visit commands use its
        /// PrimaryLink.
        /// </summary>
        private RemotePackage _lastRemotePackage;

        /// <summary>
        /// Confluence counterpart of _easyDitaOptions, also created once in Initialize and reused.
        /// </summary>
        private Confluence _conflucenOptions;

        #endregion
        /// <summary>
        /// Initializes a new instance of the FileMenuSharePageViewModel class.
        /// </summary>
        public FileMenuSharePageViewModel()
        {
            // Created before the design-mode check, so bindings have an object even in the
            // designer.
            ExportOptions = new ExportOptionsModel();

            // In design mode no services are resolved, and the service fields stay null.
            if (!ClientEnvironment.IsInDesignMode)
            {
                _settings = IoC.Resolve<ISettingsManager>();
                _messenger = IoC.Resolve<IMessenger>();
                _dialogService = IoC.Resolve<IDialogService>();
                _easyDitaProvider = IoC.Resolve<IEasyDitaProvider>();
                _exportLayoutSettings = _settings.Get<Exporting>();
                _exportManager = IoC.Resolve<IExportManager>();
            }

            // Created once here. ReloadAccounts clears and refills this same collection instead of
            // assigning a new one.
            Accounts = new ObservableCollection<AccountModel>();
        }

        /// <summary>
        /// Gets or sets the sharing option.
        /// </summary>
        public SharingOption Option
        {
            get { return _option; }
            set
            {
                SetProperty(ref _option, value);
            }
        }

        public PublishingStep Step
        {
            get { return _step; }
            set
            {
                SetProperty(ref _step, value);
            }
        }

        /// <summary>
        /// Gets or sets the publishing options.
        /// </summary>
        public FileMenuOptionsModel Options
        {
            get { return _options; }
            set
            {
                SetProperty(ref _options, value);
            }
        }

        /// <summary>
        /// Gets or sets the list of all the recent accounts.
        /// </summary>
        public ObservableCollection<AccountModel> Accounts
        {
            get { return _accounts; }
            protected set
            {
                SetProperty(ref _accounts, value);
            }
        }

        /// <summary>
        /// Gets or sets the list of all templates. 
        /// </summary>
        public ObservableCollection<TemplateInfoModel> Templates
        {
            get { return _templates; }
            protected set
            {
                SetProperty(ref _templates, value);
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                SetProperty(ref _isEnabled, value);
            }
        }

        public ExportOptionsModel ExportOptions
        {
            get { return _exportOptions; }
            set
            {
                SetProperty(ref _exportOptions, value);
            }
        }

        /// <summary>
        /// Set a new option.
        /// </summary>
        public void SetOption(SharingOption option)
        {
            // Only assigns Option. Accounts, Options and templates follow it when
            // RefreshShareOptions runs, for example from OnShareChanged or OnNavigatedTo.
            this.Option = option;
        }

        /// <summary>
        /// Initialize the view model.
        /// </summary>
        protected override void Initialize()
        {
            InitializeCommands();

            AddEvent(EventShareChanged, OnShareChanged);
            AddEvent(EventPublishOptionsChanged, OnPublishOptionsChanged);

            AddEvent<PublishFolderModel>(EventEasyDitaFolderSelected, (model) => OnEasyDitaFolderSelected(model));

            AddCommand(CommandEasyDitaFolderBrowse, DoEasyDitaFolderBrowse);
            AddCommand(CommandEasyDitaFolderAssetsBrowse, DoEasyDitaFolderAssetsBrowse);
            AddCommand(CommandPublishEasyDita, DoPublishEasyDita);
            AddCommand(CommandPublishConfluence, DoPublishConfluence);

            AddCommand(CommandPublishCopy, DoPublishCopy);
            AddCommand(CommandPublishVisit, DoPublishVisit);
            AddCommand(CommandMetadataEdit, DoMetadataEdit);
            AddCommand(CommandChangeAccount, DoChangeAccount);
            AddCommand(CommandCheckCanBeShared, CheckCanBePublish);
            AddCommand(CommandConflueceBrowse, DoConfluenceBrowse);

            // Option and both options objects must exist before RefreshShareOptions, which writes
            // to them and casts Options according to Option.
            Option = SharingOption.EasyDITA;
            _easyDitaOptions = new EasyDita();
            _conflucenOptions = new Confluence();
            RefreshShareOptions();

            // Keeps the account list in step with settings whenever another page reports that the
            // connected accounts changed.
            _messenger.Subscribe(this, "settings.accountschanged", ReloadAccounts);

            AddEvent(EventExportOptionsChanged, OnExportOptionsChanged);
            // Seeds the export options from the OutputDocumentOptions defaults, then calls
            // OnExportOptionsChanged once, so the stored scale value matches from the start.
            var defaults = new OutputDocumentOptions();
            this.ExportOptions.ImageScale = defaults.ImageScale;
            this.ExportOptions.ImageQuality = defaults.ImageQuality;
            OnExportOptionsChanged();
        }

        private void OnPublishOptionsChanged()
        {
            // Skipped while OnShareChanged is refreshing, so changes raised during that refresh
            // neither re-run the check nor overwrite the remembered template.
            if(_isChanging)
                return;

            CheckCanBePublish();
            // Remembers the newly chosen template name for the current target, so RefreshTemplates
            // can select it again later.
            var template = this.GetValue<TemplateInfoModel>(ValueExportTemplate);
            if (template != null)
            {
                RememberTemplateSelection(template.Name);
            }
        }

        private void OnExportOptionsChanged()
        {
            // Stores the scale as a whole percentage, so 1.257 becomes 126.
            SetValue(ValueExportOptionsScale, (int)Math.Round(this.ExportOptions.ImageScale * 100));
        }

        private void DoMetadataEdit()
        {
            // Sends the file menu to its Info page through the messenger instead of navigating
            // directly.
            var message = new GoToFileMenuMessage(FileMenuPageType.Info);
            _messenger.Publish("msg.uinav.gotofilemenu", message);
        }

        private void DoChangeAccount()
        {
            var message = new GoToFileMenuMessage(FileMenuPageType.Account);
            _messenger.Publish("msg.uinav.gotofilemenu", message);
        }

        private void DoPublishVisit()
        {
            // Does nothing until a publish has succeeded and returned a link.
            if (_lastRemotePackage != null)
            {
                if (_lastRemotePackage.PrimaryLink != null)
                {
                    OSHelper.OpenUri(new Uri(_lastRemotePackage.PrimaryLink));
                }
            }
        }

        private void DoPublishCopy()
        {
            if (_lastRemotePackage != null)
            {
                // An empty or missing link leaves the clipboard unchanged.
                if (!String.IsNullOrEmpty(_lastRemotePackage.PrimaryLink))
                {
                    ClipboardHelper.CopyObjectToClipboard(_lastRemotePackage.PrimaryLink);
                }
            }
        }

        /// <summary>
        /// Initialialize the commands.
        /// </summary>
        private void InitializeCommands()
        {
        }

        /// <summary>
        /// Raised when the sharing option is changed.
        /// </summary>
        private void OnShareChanged()
        {
            // Raises the guard that OnPublishOptionsChanged checks, for the length of the refresh.
            _isChanging = true;
            RefreshShareOptions();
            _isChanging = false;
        }

        private bool _isChanging;

        /// <summary>
        /// Publishes the current document to the selected Confluence page. The full account comes
        /// from settings, matched on the Id of the selected account model. The image scale is
        /// rounded to two decimals, so 1.257 becomes 1.26, and the file name is generated from the
        /// document name with an .xml extension. The job's outcome is handled in a continuation.
        /// </summary>
        protected void DoPublishConfluence()
        {
            try
            {
                //Display busy cursor.
                _messenger.Publish("msg.ui.globalbusybegin");

                var settings = _settings.Get<AppSettings.Accounts>();
                //get document as protocol
                var options = (Confluence)Options;
                var account = (ConfluenceAccount)settings.ConnectedAccounts.First(a => a.Id == options.SelectedAccount.Id);
                var documentOptions = new OutputDocumentOptions
                {
                    ImageQuality = ExportOptions.ImageQuality,
                    ImageScale = Math.Round(ExportOptions.ImageScale, 2)
                };

                var document = GetDocument();

                string filename = FileUtility.GenerateFileName(document.Name, ".xml");
                var jobOptions = new ConfluenceJobOptions(document, account, GetCurrentTemplate(), filename, options.SelectedPage.Resource as ConfluencePage)
                {
                    OutputOptions = documentOptions
                };
                var confluenceJob = new ConfluenceJob(IoC.Resolve<IConfluenceProviderFactory>(), jobOptions);

                // The continuation ends the busy state in both outcomes. A faulted job shows the
                // job's own state message. Success updates Step and _lastRemotePackage through
                // SmartDispatcher, so bound properties change on the UI thread.
                confluenceJob.StartAsync().ContinueWith((t) =>
                {
                    _messenger.Publish("msg.ui.globalbusyend");
                    if (t.IsFaulted)
                    {
                        SmartDispatcher.Dispatch(() => PDMessageBox.Error("Error", confluenceJob.JobStateMsg));
                        return;
                    }

                    SmartDispatcher.Dispatch(() =>
                    {
                        Step = PublishingStep.Shared;
                        _lastRemotePackage = t.Result;
                    });
                });
            }
            catch (Exception)
            {
                _messenger.Publish("msg.ui.globalbusyend");
                PDMessageBox.Error("Error", "Unknown error occurred.");
            }
        }

        /// <summary>
        /// Opens the Confluence browse dialog with the selected account, a callback for the chosen
        /// page and the current page, so the dialog can start from the earlier choice.
        /// </summary>
        private void DoConfluenceBrowse()
        {
            var options = (Confluence)Options;
            // The last page is passed back, so the dialog can open at the previous selection.
            var previouslySelectedPage = options.SelectedPage != null ? options.SelectedPage.Resource : null;
            var context = new NavigationContext(new
            {
                Account = options.SelectedAccount,
                Callback = new Func<SpaceResourceViewModel, bool>(OnConfluencePageSelected),
                Selected = previouslySelectedPage
            });

            _dialogService.GetDialog(CommandConflueceBrowse).OpenModal(context);
        }

        /// <summary>
        /// Dialog callback: stores the chosen page in the Confluence options and re-evaluates
        /// whether publishing is possible. The true result is handed back to the dialog.
        /// </summary>
        private bool OnConfluencePageSelected(SpaceResourceViewModel container)
        {
            var options = (Confluence)Options;
            options.SelectedPage = container;
            CheckCanBePublish();
            return true;
        }

        /// <summary>
        /// Calls to this method are compiled only when DEBUG is defined. It fills Options with a
        /// sample Confluence page for design-time display.
        /// </summary>
        [Conditional("DEBUG")]
        private void InitializeConfluenceDesignTime()
        {
            Options = new Confluence
            {
                SelectedPage = new SpaceResourceViewModel(null, null) { Name = "Resource name", Path = @"\hello\world" }
            };
        }

        /// <summary>
        /// Publishes the current document to the selected EasyDITA folder. It follows the same
        /// account lookup, scale rounding, busy messages and continuation handling as
        /// DoPublishConfluence. The destination container and file name come from SelectedPath.
        /// </summary>
        private void DoPublishEasyDita()
        {
            try
            {
                //Display busy cursor.
                _messenger.Publish("msg.ui.globalbusybegin");

                var settings = _settings.Get<AppSettings.Accounts>();
                //get document as protocol
                var options = (EasyDita)Options;
                var account = (EasyDitaAccount)settings.ConnectedAccounts.First(a => a.Id == options.SelectedAccount.Id);
                var selectedPath = options.SelectedPath;
                var documentOptions = new OutputDocumentOptions
                {
                    ImageQuality = ExportOptions.ImageQuality,
                    ImageScale = Math.Round(ExportOptions.ImageScale, 2)
                };
                var jobOptions = new EasyDitaJobOptions(GetDocument(), account, GetCurrentTemplate(),
                                                        (RepositoryContainer)selectedPath.ActualContainer, selectedPath.Name)
                                     {
                                         OutputOptions = documentOptions
                                     };

                // With automatic generation off, the job is given the chosen assets folder;
                // otherwise AssetsContainer is left unset.
                if (!options.AutogenerateAssetsFolder)
                { 
                    jobOptions.AssetsContainer = (RepositoryContainer)options.AssetsFolder.ActualFolder;
                }
                var easyDitaJob = new EasyDitaJob(jobOptions);

                easyDitaJob.StartAsync().ContinueWith((t) =>
                {
                    _messenger.Publish("msg.ui.globalbusyend");
                    if (t.IsFaulted)
                    {
                        SmartDispatcher.Dispatch(() => PDMessageBox.Error("Error", easyDitaJob.JobStateMsg));
                        return;
                    }

                    SmartDispatcher.Dispatch(() =>
                    {
                        Step = PublishingStep.Shared;
                        _lastRemotePackage = t.Result;
                    });
                });
            }
            catch (Exception)
            {
                _messenger.Publish("msg.ui.globalbusyend");
                PDMessageBox.Error("Error", "Unknown error occurred.");
            }
        }

        /// <summary>
        /// Dialog result for the file destination. It is rejected when the folder and the current
        /// assets folder sit in different repositories. Otherwise it becomes SelectedPath, with
        /// Path taken from the container rather than the model.
        /// </summary>
        private bool OnEasyDitaFolderSelected(PublishFolderModel model)
        {
            var options = (EasyDita)Options;

            if (!CheckEasyDitaRepositoryForAssetsAndFile(model, options.AssetsFolder))
                return false;

            options.SelectedPath = new PublishPathModel
                                                              {
                                                                  Id = model.Id,
                                                                  Name = model.Name,
                                                                  Path = ((RepositoryContainer)model.ActualFolder).Path,
                                                                  PublishFolder = model,
                                                                  ActualContainer = model.ActualFolder
                                                              };

            // Offered again in the recent list, once per folder and file name.
            if (!options.RecentFolders.Any(f => f.Id == model.Id && f.Name == model.Name))
                options.RecentFolders.Add(model);

            CheckCanBePublish();
            return true;
        }
        /// <summary>
        /// Dialog result for the assets folder. The repository check runs only once a file
        /// destination exists, because with none chosen there is nothing to compare.
        /// </summary>
        private bool OnEasyDitaFolderAssetsSelected(PublishFolderModel model)
        {
            var options = (EasyDita)Options;

            if(options.SelectedPath != null && !CheckEasyDitaRepositoryForAssetsAndFile(options.SelectedPath.PublishFolder, model))
                return false;

            options.AssetsFolder = model;
            CheckCanBePublish();
            return true;
        }

        /// <summary>
        /// Returns true when either folder is null. Otherwise it walks each folder's Parent chain
        /// and keeps the last Repository seen, which is the outermost one. It then compares the two
        /// Ids and shows an error when they differ. Example: assets under repository 7 and a file
        /// under repository 9 give false.
        /// </summary>
        private bool CheckEasyDitaRepositoryForAssetsAndFile(PublishFolderModel filePath, PublishFolderModel assetsPath)
        {
            if (assetsPath != null && filePath != null)
            {
                var assetsContainer = (RepositoryContainer)assetsPath.ActualFolder;
                var filesContainer = (RepositoryContainer)filePath.ActualFolder;

                Repository assetsRepository = null;
                Repository filesRepository = null;


                // The assignment is overwritten on each Repository found, so the topmost
                // Repository ancestor is the one compared.
                RepositoryContainer p = assetsContainer;
                while (p != null)
                {
                    if(p is Repository)
                        assetsRepository = (Repository)p;

                    p = p.Parent;
                }

                p = filesContainer;
                while (p != null)
                {
                    if (p is Repository)
                        filesRepository = (Repository)p;

                    p = p.Parent;
                }

                if(assetsRepository.Id != filesRepository.Id)
                {
                    PDMessageBox.Error("Different repositories", "File folder and Assets folder should be in the same repository.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the earlier file choice as a RepositoryResource under its container, so the
        /// browse dialog can preselect both the folder and the file name.
        /// </summary>
        private void DoEasyDitaFolderBrowse()
        {
            var options = (EasyDita)Options;
            var parent = options.SelectedPath == null ? null : (RepositoryContainer)options.SelectedPath.ActualContainer;
            var previouslySelectedFolder = parent == null ? null : new RepositoryResource {Name = options.SelectedPath.Name, Parent = parent};
            var context = new NavigationContext(new
                                                        {
                                                            Account = options.SelectedAccount,
                                                            Callback = new Func<RepositoryContainer, string, bool>(OnFolderSelected),
                                                            Selected = previouslySelectedFolder
                                                        });

            _dialogService.GetDialog("easydita.browse").OpenModal(context);
        }

        /// <summary>
        /// Normalises the typed file name with EasyDitaHelper.ToValidName and the .dita extension
        /// before the name is checked and stored.
        /// </summary>
        private bool OnFolderSelected(RepositoryContainer folder, string fileName)
        {
            fileName = EasyDitaHelper.ToValidName(fileName, ".dita");
            return OnEasyDitaFolderSelected(new PublishFolderModel
                                                {
                                                    Id = folder.Id,
                                                    Name = fileName,
                                                    Path = folder.Name,
                                                    ActualFolder = folder
                                                });
        }

        /// <summary>
        /// Opens a folder-only variant of the EasyDITA browse dialog, preselecting the current
        /// assets folder if there is one.
        /// </summary>
        private void DoEasyDitaFolderAssetsBrowse()
        {
            var options = (EasyDita)Options;

            var context = new NavigationContext(new
            {
                Account = options.SelectedAccount,
                Callback = new Func<RepositoryContainer, bool>(OnFolderAssetsSelected),
                Selected = options.AssetsFolder == null ? null : (RepositoryContainer)options.AssetsFolder.ActualFolder
            });

            _dialogService.GetDialog("easydita.browse.onlyfolder").OpenModal(context);
        }

        /// <summary>
        /// Both Name and Path take the folder name, because an assets target has no separate file
        /// name.
        /// </summary>
        private bool OnFolderAssetsSelected(RepositoryContainer folder)
        {
            return OnEasyDitaFolderAssetsSelected(new PublishFolderModel
                                                {
                                                    Id = folder.Id,
                                                    Name = folder.Name,
                                                    Path = folder.Name,
                                                    ActualFolder = folder
                                                });
        }

        /// <summary>
        /// Handler for settings.accountschanged: it reloads the accounts of the current target and
        /// re-evaluates the publish state, since the selected account may be gone.
        /// </summary>
        private void ReloadAccounts()
        {
            switch (Option)
            {
                case SharingOption.EasyDITA:
                    ReloadAccounts(AccountProvider.EasyDita);
                    CheckCanBePublish();
                    break;
                case SharingOption.Confluence:
                    ReloadAccounts(AccountProvider.Confluence);
                    CheckCanBePublish();
                    break;
            }
        }

        /// <summary>
        /// Refills Accounts in place with the connected accounts of the given provider, each mapped
        /// to an AccountModel. With no matching accounts the list ends up empty.
        /// </summary>
        private void ReloadAccounts(AccountProvider provider)
        {
            var accounts = _settings.Get<AppSettings.Accounts>();
            this.Accounts.Clear();
            foreach (var account in accounts.ConnectedAccounts.Where(a => a.AccountProvider == provider))
            {
                this.Accounts.Add(ModelMapper.Map(account));
            }
        }

        /// <summary>
        /// Resolves the selected TemplateInfoModel in the value store to its TemplateInfo, by Id,
        /// in the current target's template list. First throws when nothing matches. Both callers
        /// run it inside their try block.
        /// </summary>
        private TemplateInfo GetCurrentTemplate()
        {
            TemplateInfo[] templates;

            switch (this.Option)
            {
                case SharingOption.EasyDITA:
                    templates = _exportManager.DitaTemplates;
                    break;

                case SharingOption.Confluence:
                    templates = _exportManager.ConfluenceTemplates;
                    break;

                default:
                    templates = null;
                    break;
            }

            TemplateInfoModel templateModel = this.GetValue<TemplateInfoModel>(ValueExportTemplate);
            return templates.First(t => t.Id == templateModel.Id);
        }

        /// <summary>
        /// Rebuilds Templates for the current target and selects a template in the value store, so
        /// the view shows the list and its selection together.
        /// </summary>
        private void RefreshTemplates()
        {
            string lastTemplateName = string.Empty;
            TemplateInfo[] templates;
            switch (Option)
            {
                case SharingOption.EasyDITA:
                    templates = _exportManager.DitaTemplates;
                    lastTemplateName = _exportLayoutSettings.LastDitaTemplateName;
                    break;
                case SharingOption.Confluence:
                    templates = _exportManager.ConfluenceTemplates;
                    lastTemplateName = _exportLayoutSettings.LastConfluenceTemplateName;
                    break;
                default:
                    templates = null;
                    break;
            }

            if (templates != null)
            {
                Templates =
                    new ObservableCollection<TemplateInfoModel>(templates.Select(t => new TemplateInfoModel
                                                                                          {
                                                                                              Id = t.Id,
                                                                                              Name = t.Name,
                                                                                              Preview =
                                                                                                  t.ArticlePreviewPath
                                                                                          }));

                // Prefers the last used name and otherwise takes the first entry. Example: with
                // templates A and B, a last name of B selects B, while a last name of C selects A.
                var template = Templates.FirstOrDefault(q => q.Name == lastTemplateName) ?? Templates.FirstOrDefault();
                if (template != null)
                {
                    RememberTemplateSelection(template.Name);
                }

                SetValue(ValueExportTemplate, template);
                // Only the EasyDita command is toggled here. RefreshShareOptions then calls
                // CheckCanBePublish, which sets the command for the current target from its
                // selections.
                if (templates.Length == 0)
                {
                    ChangeCommandState(CommandPublishEasyDita, false);
                }
                else
                {
                    ChangeCommandState(CommandPublishEasyDita, true);
                }
            }
            else
            {
                // With no template list for the option, both the collection and the stored
                // selection are cleared.
                Templates = null;
                SetValue<object>(ValueExportTemplate, null);
            }
        }

        /// <summary>
        /// Writes the name into the Exporting settings field for the current target. Any other
        /// Option value leaves the settings unchanged.
        /// </summary>
        private void RememberTemplateSelection(string lastTemplateName)
        {
            switch (Option)
            {
                case SharingOption.EasyDITA:
                    _exportLayoutSettings.LastDitaTemplateName = lastTemplateName;
                    break;
                case SharingOption.Confluence:
                    _exportLayoutSettings.LastConfluenceTemplateName = lastTemplateName;
                    break;
            }
        }

        /// <summary>
        /// Maps the application's current document into the output Document model that the job
        /// options take.
        /// </summary>
        protected Document GetDocument()
        {
            return ModelMapper.Map(Global.CurrentDocument);
        }

        /// <summary>
        /// IsEnabled is true when any account exists or the template list is empty. For example, 0
        /// accounts with 3 templates gives false, and 0 accounts with 0 templates gives true. Each
        /// target then enables its publish command only when its required selections are present.
        /// </summary>
        protected void CheckCanBePublish()
        {
            IsEnabled = Accounts.Count > 0 || Templates.Count == 0;

            switch (Option)
            {
                case SharingOption.EasyDITA:
                    {
                        var options = (EasyDita)Options;
                        var canBePublished = options.SelectedPath != null && options.SelectedAccount != null;
                        // The assets folder is required only when it is not generated
                        // automatically.
                        canBePublished &= options.AutogenerateAssetsFolder || options.AssetsFolder != null;
                        ChangeCommandState(CommandPublishEasyDita, canBePublished);
                    }
                    break;

                case SharingOption.Confluence:
                    {
                        var options = (Confluence)Options;
                        var canBePublished = options.SelectedAccount != null && options.SelectedPage != null;
                        ChangeCommandState(CommandPublishConfluence, canBePublished);
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs the full refresh on every visit, so Step returns to Sharing and the first account
        /// is selected again.
        /// </summary>
        public override void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            RefreshShareOptions();
        }

        /// <summary>
        /// Order matters here. Accounts are reloaded before the first one is taken as the
        /// selection, and Options is switched before RefreshTemplates and CheckCanBePublish, which
        /// cast it by Option. RecentFolders is replaced by an empty collection on each EasyDITA
        /// refresh.
        /// </summary>
        private void RefreshShareOptions()
        {
            switch (Option)
            {
                case SharingOption.EasyDITA:
                    ReloadAccounts(AccountProvider.EasyDita);
                    _easyDitaOptions.SelectedAccount = Accounts.FirstOrDefault();
                    _easyDitaOptions.RecentFolders = new ObservableCollection<PublishFolderModel>();

                    Options = _easyDitaOptions;
                    break;

                case SharingOption.Confluence:
                    ReloadAccounts(AccountProvider.Confluence);
                    _conflucenOptions.SelectedAccount = Accounts.FirstOrDefault();
                    Options = _conflucenOptions;
                    break;
            }

            Step = PublishingStep.Sharing;
            RefreshTemplates();
            CheckCanBePublish();
        }
    }
}
