/*
 * View model of the main window: it restores and saves the window's size and state through the
 * Layout settings, keeps maximized, active, update and busy values for bindings, and offers close,
 * minimize and maximize/restore commands. It follows the current document through messenger
 * notifications, adding Undo, Redo, Save and SaveAs command bindings when one opens and clearing
 * the window's bindings when it closes. During a recording it minimizes the window and afterwards
 * restores the earlier state and brings the window forward. Initialize uses Window and the
 * services resolved in the constructor.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Bobasoft;
using Bobasoft.Presentation;
using Bobasoft.Presentation.MVVM;
using PD.Core;
using static PD.Core.CoreMessages.Recording;
using PD.Core.Input;
using PD.Core.Messaging;
using PD.Core.PDSettings;
using PD.Core.UndoManager;
using static ProcessDocumentor.Metro.Messages.Document;
using static ProcessDocumentor.Metro.Messages.Notifications;
using static ProcessDocumentor.Metro.Messages.UI;
using static ProcessDocumentor.Metro.Messages.UINavigation;
using ProcessDocumentor.Metro.Models;
using static ProcessDocumentor.Metro.PDSettings.UISettings;
using Application = System.Windows.Application;

namespace ProcessDocumentor.Metro
{
    public class MainWindowViewModel : WindowModel
    {
        private DocumentModel _document;
        private readonly IUndoManager _undoManager;
        /// <summary>
        /// Saved when recording starts from Idle and restored when recording returns to Idle; it is
        /// Normal until first saved.
        /// </summary>
        private WindowState _stateBeforeRecordingStarted;
        private readonly IMessenger _messenger;
        private Layout _layoutSettings;

        public const string CommandDoClose = "window.close";
        public const string CommandDoMinimize = "window.minimize";
        public const string CommandDoMaximizeRestore = "window.maximizerestore";

        public const string ValueIsMaximized = "window.ismaximized";
        public const string ValueNavigationIsVisible = "navigation.isvisible";
        public const string ValueIsActive = "window.isactive";
        public const string ValueUpdateAvailable = "update.available";
        public const string ValueUpdateInfo = "update.info";
        public const string ValueBusyBlur = "busy.blur";

        public MainWindowViewModel()
        {
            // In design mode no services are resolved, so these fields stay null.
            if (!ClientEnvironment.IsInDesignMode)
            {
                _undoManager = IoC.Resolve<IUndoManager>();
                _layoutSettings = IoC.Resolve<ISettingsManager>().Get<Layout>();
                _messenger = IoC.Resolve<IMessenger>();
                _messenger.Subscribe<RecorderStateChangedMessage>(this, PD.Core.CoreMessages.Recording.RecorderStateChanged, OnRecordingStateChanged);
            }            
        }

        public DocumentModel Document
        {
            get { return _document; }
            set { SetProperty(ref _document, value); }
        }

        protected override void Initialize()
        {
            InitializeCommands();

            this.SetValue(ValueIsMaximized, Window.WindowState == WindowState.Maximized);
            
            // The size comes from the saved layout; the SizeChanged handler below writes it back
            // only in Normal state, so a maximized size never replaces the stored normal size.
            Window.Width = _layoutSettings.MainWindowSize.Width;
            Window.Height = _layoutSettings.MainWindowSize.Height;

            Window.SizeChanged += (sender, args) =>
            {
                if (Window.WindowState == WindowState.Normal)
                    _layoutSettings.MainWindowSize = args.NewSize;
            };

            Window.StateChanged += (sender, args) =>
            {
                this.SetValue(ValueIsMaximized, Window.WindowState == WindowState.Maximized);

                // Minimized is never stored, so the saved state is always Normal or Maximized.
                if (Window.WindowState != WindowState.Minimized)
                    _layoutSettings.MainWindowState = Window.WindowState;
            };

            Window.Loaded += (sender, args) =>
            {
                // The saved state is applied only once the window has loaded, and ValueIsMaximized
                // is set again to match it.
                Window.WindowState = _layoutSettings.MainWindowState;
                this.SetValue(ValueIsMaximized, Window.WindowState == WindowState.Maximized);
            };

            Window.Activated += (sender, args) => this.SetValue(ValueIsActive, true);
            Window.Deactivated += (sender, args) => this.SetValue(ValueIsActive, false);

            // Seeds the value from the current state; the handlers above report only later
            // changes.
            this.SetValue(ValueIsActive, Window.IsActive);

            RefreshDocument();

            // The start-up document is opened before this window exists, so its "documentopened"
            // is never seen here: its bindings are added now.
            if (Document != null)
                OnDocumentOpened(null);

            // These subscriptions come after the start-up check above, so that document's bindings
            // are added once.
            _messenger.Subscribe<DocumentClosedMessage>(this, "msg.ui.documentclosed", OnDocumentClosed);
            _messenger.Subscribe<DocumentOpenedMessage>(this, "msg.ui.documentopened", OnDocumentOpened);
            _messenger.Subscribe<UpdateNotificationMessage>(this, "update.notification",
                OnUpdate);
            // Defaults for bound values; an update notification later sets the description and
            // turns ValueUpdateAvailable on.
            this.SetValue(ValueUpdateAvailable, false);

            this.SetValue(ValueBusyBlur, 0.0);

            // Begin and end set IsBusy and a blur amount of 6 or 0; they do not nest, so one end
            // clears the busy state left by any number of begins.
            _messenger.Subscribe(this, "msg.ui.globalbusybegin", () =>
            {
                IsBusy = true;
                if (IsBusy)
                {
                    this.SetValue(ValueBusyBlur, 6.0);
                }
            });
            _messenger.Subscribe(this, "msg.ui.globalbusyend", () =>
            {
                IsBusy = false;
                if (!IsBusy)
                {
                    this.SetValue(ValueBusyBlur, 0.0);
                }
            });
        }

        private void OnUpdate(UpdateNotificationMessage e)
        {
            this.SetValue(ValueUpdateInfo, e.UpdateInfo.VersionDescription);
            this.SetValue(ValueUpdateAvailable, true);
        }

        /// <summary>
        /// The four bindings route the standard commands to the undo manager and to messenger
        /// requests; OnDocumentClosed removes them.
        /// </summary>
        private void OnDocumentOpened(DocumentOpenedMessage message)
        {
            Window.CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, DoUndo));
            Window.CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, DoRedo));
            Window.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, DoSave));
            Window.CommandBindings.Add(new CommandBinding(ApplicationCommands.SaveAs, DoSaveAs));

            RefreshDocument();
        }

        private void OnDocumentClosed(DocumentClosedMessage message)
        {
            RefreshDocument();

            // Clear removes every command binding on the window, not only the four added in
            // OnDocumentOpened.
            Window.CommandBindings.Clear();
        }

        private void RefreshDocument()
        {
            // Reads the application-wide current document, so neither message's contents are used.
            Document = Global.CurrentDocument;

        }


        private void InitializeCommands()
        {
            this.AddCommand(CommandDoClose, DoClose);
            this.AddCommand(CommandDoMinimize, DoMinimize);
            this.AddCommand(CommandDoMaximizeRestore, DoMaximizeRestore);
        }

        /// <summary>
        /// Save As does not save here; it asks for navigation to the file menu's Save As page.
        /// </summary>
        private void DoSaveAs(object sender, ExecutedRoutedEventArgs e)
        {
            _messenger.Publish("msg.uinav.gotofilemenu", new GoToFileMenuMessage(FileMenuPageType.SaveAs));
        }

        private void DoSave(object sender, ExecutedRoutedEventArgs e)
        {
            _messenger.Publish("msg.document.dosave", new DoSaveMessage());
        }

        private void DoRedo(object sender, ExecutedRoutedEventArgs e)
        {
            _undoManager.Redo();
        }

        private void DoUndo(object sender, ExecutedRoutedEventArgs e)
        {
            _undoManager.Undo();
        }

        private void DoClose()
        {
            Window.Close();
        }

        private void DoMinimize()
        {
            Window.WindowState = WindowState.Minimized;
        }

        private void OnRecordingStateChanged(RecorderStateChangedMessage recorderStateChangedMessage)
        {
            switch (recorderStateChangedMessage.NewState)
            {
                case RecorderState.Idle:
                    // The pre-recording state returns and the window is made topmost briefly to
                    // come to the front, with DoEvents letting pending window messages run before
                    // activation and before topmost is cleared.
                    Window.WindowState = _stateBeforeRecordingStarted;
                    Window.Topmost = true;
                    System.Windows.Forms.Application.DoEvents();
                    Window.Activate();
                    System.Windows.Forms.Application.DoEvents();
                    Window.Topmost = false;
                    break;
                case RecorderState.Recording:
                {
                    // Only Idle to Recording saves state and minimizes; entering Recording from
                    // another state leaves the window and the saved state unchanged.
                    if (recorderStateChangedMessage.OldState == RecorderState.Idle)
                    {
                        //save state and minimize app
                        _stateBeforeRecordingStarted = Window.WindowState;
                        Window.WindowState = WindowState.Minimized;
                    }
                }
                    break;
            }
        }

        private void DoMaximizeRestore()
        {
            // Any state other than Maximized, Minimized included, becomes Maximized.
            Window.WindowState = Window.WindowState == WindowState.Maximized
                ? WindowState.Normal
                : WindowState.Maximized;
        }
    }
}
