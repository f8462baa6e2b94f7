using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Bobasoft;
using PD.Common.Logging;
using PD.Core.Input;
using PD.Core.Messaging;
using PD.Core.PDSettings;
using PD.Core.StorageProvider;
using ProcessDocumentor.Metro.Helpers;
using ProcessDocumentor.Metro.Models;

namespace ProcessDocumentor.Metro {
    
    
    /// <summary>
    /// App
    /// </summary>
    public class App : System.Windows.Application, System.Windows.Markup.IComponentConnector {
        private static string fileToOpen;
        private static SplashScreen _splash;
        private bool _contentLoaded;

        protected List<IMessageListener> _messageListeners = new List<IMessageListener>();

        [STAThread]
        public static void Main(string[] args)
        {
            fileToOpen = TryRecognizeTheFileToOpen(args);
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }

        private static string TryRecognizeTheFileToOpen(string[] args)
        {
            if (args.Length == 0)
                return null;

            string path = args[0];
            if (File.Exists(path))
                return path;

            return null;
        }

        public App()
        {
            InitializeComponent();
            DispatcherUnhandledException += OnUnhandledException;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            _splash = new SplashScreen();
            _splash.Show();

            Task.Factory.StartNew(InitializeEnvironmentAsync)
                .ContinueWith(InitializeEnvironmentSync, TaskScheduler.FromCurrentSynchronizationContext())
                .ContinueWith(RunApplication, TaskScheduler.FromCurrentSynchronizationContext());

            base.OnStartup(e);
        }

        private void RunApplication(Task task)
        {
            // A failed start-up is thrown again on the dispatcher, where OnUnhandledException logs
            // it, tells the user and ends the program.
            if (task.IsFaulted)
                Dispatcher.BeginInvoke(new Action(task.Wait));
            else
                RunNormalApplication();
        }

        private void RunNormalApplication()
        {
            MainWindow mainWindow = new MainWindow();
            Application.Current.MainWindow = mainWindow;
            _splash.Close();
            mainWindow.Show();

            if (!string.IsNullOrEmpty(fileToOpen))
                OpenExistingDocument(fileToOpen);

            Task.Factory.StartNew(CheckForUpdates);
        }

        private void OpenExistingDocument(string fileName)
        {
            try
            {
                var messenger = IoC.Resolve<IMessenger>();
                PD.Core.Models.Document document = null;

                Task.Factory.StartNew(() =>
                {
                    messenger.Publish("msg.ui.globalbusybegin");
                    var storageProvider = IoC.Resolve<IStorageProvider>("fileSystem");
                    document = storageProvider.Read(fileName);
                }).ContinueWith(t =>
                {
                    // Read returns null for a file it can't read.
                    if (t.IsFaulted || document == null)
                    {
                        messenger.Publish("msg.ui.globalbusyend");
                        ShowCouldNotOpenMessage(fileName);
                        return;
                    }

                    var message = new Messages.Document.DoOpenMessage(Messages.Document.DoOpenMessage.OpenMode.Existing) { Document = document };
                    IoC.Resolve<IMessenger>().Publish("msg.document.doopen", message);
                    messenger.Publish("msg.ui.globalbusyend");
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception)
            {
                ShowCouldNotOpenMessage(fileName);
            }
        }

        private static void ShowCouldNotOpenMessage(string fileName)
        {
            MessageBox.Show(string.Format("Could not open file {0}. It might be corrupted.", fileName), "StepShot", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private void CheckForUpdates()
        {
            Thread.Sleep(20000);

            var updateInfo = PD.Core.Server.ServerInfoProvider.GetUpdatesInfo();
            if (updateInfo != null)
            {
                IoC.Resolve<IMessenger>().Publish("update.notification", new Messages.Notifications.UpdateNotificationMessage { UpdateInfo = updateInfo });
            }
        }

        private void InitializeEnvironmentAsync()
        {
            AppSettings.General.TryClearAllTemps();
            AppSettings.General.SetupWorkFloders();

            var resolver = new DependencyResolver();
            IoC.Initialize(resolver);
            IoC.Register<IDependencyResolver>(resolver);

            IoC.Register<Bobasoft.Serialization.IConverter, CryptoBinaryConverter>(Lifetime.Transient, "cryptobinary");
            IoC.Register<IMessenger, Messenger>();
            IoC.Register<PD.Core.UndoManager.IUndoManager, PD.Core.UndoManager.DefaultUndoManager>();
            IoC.Register<IStorageProvider, FileSystemStorageProvider>(Lifetime.Singleton, "fileSystem");
            IoC.Register<ISettingsManager, Services.SettingsManager>();
            IoC.Resolve<ISettingsManager>().Load();
            IoC.Register<PD.Core.Services.ILicenseService, PD.Core.Services.DefaultLicenseService>();
            IoC.Register<PD.Outputs.IExportManager, PD.Outputs.DefaultExportManager>();
            IoC.Resolve<PD.Outputs.IExportManager>().ReloadAsync().ContinueWith(t => { }).Wait();
            IoC.Register<PD.Outputs.Remote.EasyDita.IEasyDitaProvider, PD.Outputs.Remote.EasyDita.EasyDitaProvider>();
            IoC.Register<PD.Outputs.Remote.Confluence.IConfluenceProviderFactory, PD.Outputs.Remote.Confluence.DefaultConfluenceProviderFactory>();
            IoC.Register<PD.Core.Capture.IScreenshotCapture>(new PD.Core.Capture.ScreenShotCapture());
            IoC.Register<ISlideFactory>(new SlideFactory());
            IoC.Register<Services.ISoundManager>(new Services.SoundManager());
            IoC.Register<PD.Core.DialogService.IDialogService, DialogService.DefaultDialogService>();
            IoC.Register<PD.Core.UI.IMessageBoxService, MessageBoxes.MessageBoxService>();

            RegisterListeners();
            BuildDialogs();

            var settingsManager = IoC.Resolve<ISettingsManager>();
            var general = settingsManager.Get<AppSettings.General>();
            if (!general.FirstStartupTime.HasValue)
            {
                general.FirstStartupTime = DateTime.Now;
                settingsManager.Save();
            }

            LoadSettings();
            InitializeApplicationCommands();

            Thread.Sleep(1000);
        }

        private void InitializeApplicationCommands()
        {
            ApplicationCommands.SaveAs.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift));
            ApplicationCommands.Redo.InputGestures.Clear();
            ApplicationCommands.Redo.InputGestures.Add(new KeyGesture(Key.Y, ModifierKeys.Control));
            ApplicationCommands.Redo.InputGestures.Add(new KeyGesture(Key.Z, ModifierKeys.Control | ModifierKeys.Shift));
        }

        private void RegisterListeners()
        {
            _messageListeners.Add(IoC.Resolve<DocumentMessageListener>());
            _messageListeners.Add(IoC.Resolve<UINavigationMessageListener>());

            foreach (var listener in _messageListeners)
            {
                listener.Start();
            }
        }

        private void LoadSettings()
        {
            Global.Options = new AppOptionsModel();
            OptionsHelper.MapToOptions(Global.Options, IoC.Resolve<ISettingsManager>());
        }

        private void InitializeEnvironmentSync(Task task)
        {
            // The background part's failure is passed on to RunApplication.
            task.Wait();
            var inputCaptureManager = new InputCaptureManager();
            IoC.Register<IRecordingController>(inputCaptureManager);
            IoC.Register<IHotkeyController>(inputCaptureManager);
            inputCaptureManager.RefreshHotkeys();
            inputCaptureManager.PauseHotkeyCapture();

            Global.MainPage = new MainPage();
            Global.FileMenuPage = new FileMenuPage();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            IoC.Resolve<ISettingsManager>().Save();
            PD.Core.PDEnvironment.TryCleanup();
            base.OnExit(e);
        }

        private void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            SystemLog.Instance.Fatal(e.Exception);
            trySaveCurrentDocument();
            MessageBox.Show(ProcessDocumentor.Metro.Properties.Resources.App_OnUnhandledException_Application_level_error_message, ProcessDocumentor.Metro.Properties.Resources.App_OnUnhandledException_Application_level_error_title, MessageBoxButton.OK);
            e.Handled = true;
            Shutdown(1);
        }

        private void trySaveCurrentDocument()
        {
            try
            {
                if (Global.CurrentDocument != null)
                {
                    var writer = DocumentRW.GetDocumentReader(PD.Core.Models.DocumentVersion.V1);
                    string backupFilePath = IoC.Resolve<ISettingsManager>().Get<AppSettings.General>().GenerateBackupFilePath();
                    writer.WriteToFile(backupFilePath, ModelMapper.Map(Global.CurrentDocument));
                    ProcessDocumentor.Metro.Properties.Settings.Default.BackupFile = backupFilePath;
                    ProcessDocumentor.Metro.Properties.Settings.Default.Save();
                }
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Warn("Could not create current document backup.");
                SystemLog.Instance.Error(ex);
            }
        }

        protected void BuildDialogs()
        {
            var dialogService = IoC.Resolve<PD.Core.DialogService.IDialogService>();

            dialogService.AddDialog<Dialogs.DialogContainer>("test1")
                .AddPage<Dialogs.TestDialog.Page1>()
                .AddPage<Dialogs.TestDialog.Page2>();

            dialogService.AddDialog<Dialogs.Recording.RecordingDialog>("recording")
                .AddPage<Dialogs.Recording.RecordingPage>();

            dialogService.AddDialog<Dialogs.DialogContainer>("activation")
                .AddPage<Dialogs.ActivationDialog.ActivationPage>();

            dialogService.AddDialog<Dialogs.DialogContainer>("accountconnect")
                .AddPage<Dialogs.AccountConnect.ConnectPage>()
                .AddPage<Dialogs.AccountConnect.AuthenticationPage>()
                .AddPage<Dialogs.AccountConnect.FinishPage>();

            dialogService.AddDialog<Dialogs.DialogContainer>("share")
                .AddPage<Dialogs.Share.SharePage>();

            dialogService.AddDialog<Dialogs.DialogContainer>("easydita.browse")
                .AddPage<Dialogs.EasyDita.BrowsePage>();

            dialogService.AddDialog<Dialogs.DialogContainer>("easydita.browse.onlyfolder")
                .AddPage<Dialogs.EasyDita.BrowseOnlyFolderPage>();

            dialogService.AddDialog<Dialogs.DialogContainer>("confluence.browse")
                .AddPage<Dialogs.Confluence.BrowsePage>();
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/StepsToReproduce;component/app.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\App.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            this._contentLoaded = true;
        }
    }
}
