/*
 * Runs the file menu: a page with an inner frame that shows one option pane at a time, and a view
 * model that maps command keys to actions that swap those panes. Each pane type is built on first
 * use and kept in a dictionary, so a pane comes back with the same instance and its state.
 * Document messages drive navigation: an opened or saved document sends the app to the main page,
 * and a closed one shows the Open pane. The page forwards inner-frame navigation events to each
 * pane's model, so every pane gets OnNavigatingFrom and OnNavigatedTo calls. Leaving the menu
 * empties the frame, saves settings and goes back.
 */
namespace ProcessDocumentor.Metro
{
    #region Using

    using Bobasoft;
    using Bobasoft.Presentation.MVVM;

    using PD.Core.Messaging;
    using PD.Core.PDSettings;

    using static ProcessDocumentor.Metro.Messages.Document;
    using static ProcessDocumentor.Metro.Messages.UI;
    using static ProcessDocumentor.Metro.Messages.UINavigation;

    using System;
    using System.Collections.Generic;
    using System.Windows.Controls;

    #endregion

    public class FileMenuPageViewModel : PageModel
    {
        /// <summary>
        /// String keys under which the commands are registered in InitializeCommands and later
        /// looked up in Commands to set IsChecked or the enabled state.
        /// </summary>
        public const string CommandGoBack = "navigation.goback";
        public const string CommandGoInfo = "option.info";
        public const string CommandGoNew = "option.new";
        public const string CommandGoOpen = "option.open";
        public const string CommandGoSave = "option.save";
        public const string CommandGoSaveAs = "option.saveas";
        public const string CommandGoShare = "option.share";
        public const string CommandGoExport = "option.export";
        public const string CommandGoClose = "option.close";
        public const string CommandGoAccount = "option.account";
        public const string CommandGoOptions = "option.options";

        private IMessenger _messenger;
        /// <summary>
        /// One pane instance per pane type, kept for the life of this view model and never removed,
        /// so panes are built at most once each.
        /// </summary>
        private Dictionary<Type, PageBase> _openedOptions = new Dictionary<Type, PageBase>();

        public FileMenuPageViewModel()
        {
            // Resolved here rather than in Initialize, so the IoC container must already hold an
            // IMessenger when the page is built.
            this._messenger = IoC.Resolve<IMessenger>();
        }

        #region Exposed Methods For FileMenu Page

        /// <summary>
        /// Public entry points that let the hosting FileMenuPage trigger the private actions from
        /// outside the view model.
        /// </summary>
        public void GoToOpenPage()
        {
            this.GoOpen();
        }

        public void GoToInfoPage()
        {
            this.GoInfo();
        }

        public void GoToExportPage()
        {
            this.GoExport();
        }

        public void GoToSharePage()
        {
            this.GoShare();
        }

        /// <summary>
        /// Despite its name, this shows no pane: GoSave publishes a save request and may leave the
        /// menu at once.
        /// </summary>
        public void GoToSavePage()
        {
            this.GoSave();
        }

        public void GoToSaveAsPage()
        {
            this.GoSaveAs();
        }

        public void GoToAccountPage()
        {
            this.GoAccount();
        }

        #endregion

        protected override void Initialize()
        {
            // Commands must exist before the subscriptions, since OnDocumentClosed calls GoOpen,
            // which reads Commands[CommandGoOpen].
            this.InitializeCommands();

            _messenger.Subscribe<DocumentClosedMessage>(this, "msg.ui.documentclosed", this.OnDocumentClosed);
            _messenger.Subscribe<DocumentOpenedMessage>(this, "msg.ui.documentopened", this.OnDocumentOpened);
            _messenger.Subscribe<DocumentSavedMessage>(this, "msg.ui.documentsaved", this.OnDocumentSaved);
        }

        private void OnDocumentOpened(DocumentOpenedMessage e)
        {
            // Once a document is open the menu has nothing left to do, so the app moves to its
            // main page.
            this._messenger.Publish("msg.uinav.gotomainpage", new GoToMainPageMessage());
        }

        private void OnDocumentClosed(DocumentClosedMessage e)
        {
            // With no document left, the Open pane is shown and its command is marked checked.
            this.GoOpen();
        }

        private void OnDocumentSaved(DocumentSavedMessage e)
        {
            this._messenger.Publish("msg.uinav.gotomainpage", new GoToMainPageMessage());
        }

        public override void OnNavigatedTo()
        {
            // Close is enabled only while a document is loaded; this is re-checked on every visit
            // because the document can change while the menu is away.
            this.ChangeCommandState(FileMenuPageViewModel.CommandGoClose, Global.CurrentDocument != null);
        }

        #region Page Initialization

        private void InitializeCommands()
        {
            this.AddCommand(FileMenuPageViewModel.CommandGoBack, DoGoBack);
            this.AddCommand(FileMenuPageViewModel.CommandGoInfo, this.GoInfo);
            this.AddCommand(FileMenuPageViewModel.CommandGoNew, this.GoNew);
            this.AddCommand(FileMenuPageViewModel.CommandGoOpen, this.GoOpen);
            this.AddCommand(FileMenuPageViewModel.CommandGoSave, this.GoSave);
            this.AddCommand(FileMenuPageViewModel.CommandGoSaveAs, this.GoSaveAs);
            this.AddCommand(FileMenuPageViewModel.CommandGoShare, this.GoShare);
            this.AddCommand(FileMenuPageViewModel.CommandGoExport, this.GoExport);
            // Close is registered with extra arguments, and its enabled state is then set from the
            // current document in OnNavigatedTo.
            this.AddCommand(FileMenuPageViewModel.CommandGoClose, this.GoClose, false, true);
            this.AddCommand(FileMenuPageViewModel.CommandGoAccount, this.GoAccount);
            this.AddCommand(FileMenuPageViewModel.CommandGoOptions, this.GoOptions);
        }

        #endregion

        #region Actions

        /// <summary>
        /// Each Go action below shows its pane in the inner frame and then marks its own command as
        /// checked.
        /// </summary>
        private void GoInfo()
        {
            this.NavigateInsideTo<FileMenuPages.FileMenuInfoPage>();
            Commands[CommandGoInfo].IsChecked = true;
        }

        private void GoNew()
        {
            this.NavigateInsideTo<FileMenuPages.FileMenuNewPage>();
            Commands[CommandGoNew].IsChecked = true;
        }

        private void GoOpen()
        {
            this.NavigateInsideTo<FileMenuPages.FileMenuOpenPage>();
            Commands[CommandGoOpen].IsChecked = true;
        }
        
        private void GoSave()
        {
            // Without a document there is nothing to save, so the menu stays as it is.
            if (Global.CurrentDocument == null)
            {
                return;
            }

            // IsDirty is checked after the save request has been published. If the save leaves the
            // document clean, the menu closes. If it is still dirty, or was never saved (the handler
            // then shows the Save As pane), the menu stays open.
            this._messenger.Publish("msg.document.dosave", new DoSaveMessage());

            if (Global.CurrentDocument.IsSaved && !Global.CurrentDocument.IsDirty)
            {
                DoGoBack();
            }
        }

        private void GoSaveAs()
        {
            this.NavigateInsideTo<FileMenuPages.FileMenuSaveAsPage>();
            Commands[CommandGoSaveAs].IsChecked = true;
        }

        private void GoShare()
        {
            this.NavigateInsideTo<FileMenuPages.FileMenuSharePage>();
            Commands[CommandGoShare].IsChecked = true;
        }

        private void GoExport()
        {
            this.NavigateInsideTo<FileMenuPages.FileMenuExportPage>();
            Commands[CommandGoExport].IsChecked = true;
        }

        /// <summary>
        /// Only publishes the request; if a DocumentClosedMessage follows, OnDocumentClosed moves
        /// the menu to the Open pane.
        /// </summary>
        private void GoClose()
        {
            this._messenger.Publish("msg.document.doclose", new DoCloseMessage());
        }

        private void GoAccount()
        {
            this.NavigateInsideTo<FileMenuPages.FileMenuAccountPage>();
            Commands[CommandGoAccount].IsChecked = true;
        }

        private void GoOptions()
        {
            this.NavigateInsideTo<FileMenuPages.FileMenuOptionsPage>();
            Commands[CommandGoOptions].IsChecked = true;
        }
        
        /// <summary>
        /// Looks up the cached pane by type and builds it only on a miss; for example, the first
        /// GoInfo creates a FileMenuInfoPage and stores it, and the second reuses it. The cast on
        /// return holds because the entry under typeof(T) was created as T. The host page must be a
        /// FileMenuPage, or the cast to it throws.
        /// </summary>
        private T NavigateInsideTo<T>() where T : PageBase, new()
        {
            PageBase page;
            if (!this._openedOptions.TryGetValue(typeof(T), out page))
            {
                page = new T();
                this._openedOptions.Add(typeof(T), page);
            }

            FileMenuPage fileMenuPage = (FileMenuPage)this.Page;

            fileMenuPage.frame.Navigate(page);

            return (T)page;
        }

        /// <summary>
        /// Hides the base DoGoBack with the new modifier. Navigating the frame to null first lets
        /// the current pane get OnNavigatingFrom through the frame's Navigating handler; settings
        /// are then saved, so option changes are written before the outer navigation returns to the
        /// previous page.
        /// </summary>
        private new void DoGoBack()
        {
            FileMenuPage fileMenuPage = (FileMenuPage)this.Page;

            fileMenuPage.frame.Navigate(null);

            IoC.Resolve<ISettingsManager>().Save();

            this.Page.NavigationService.GoBack();
        }

        #endregion
    }

    /// <summary>
    /// Interaction logic for FileMenu.xaml
    /// </summary>
    public partial class FileMenuPage : PageBase
    {
        public FileMenuPage()
        {
            this.InitializeComponent();

            // Set after InitializeComponent, which creates the frame that the handlers below
            // attach to.
            this.Model = new FileMenuPageViewModel();

            // Monitor Frame navigation
            this.frame.NavigationService.Navigating += (sender, args) =>
            {
                Frame frame = (Frame)sender;

                // Navigating fires before the content changes, so Content is still the pane being
                // left, and only that pane gets OnNavigatingFrom.
                PageBase page = frame.NavigationService.Content as PageBase;

                if (page != null)
                {
                    page.Model.OnNavigatingFrom();
                }
            };

            this.frame.NavigationService.Navigated += (sender, args) =>
            {
                // args.Content is the pane just shown; when the frame is navigated to null, as in
                // DoGoBack, it is null and no model is called.
                PageBase page = args.Content as PageBase;

                if (page != null)
                {
                    page.Model.OnNavigatedTo();
                }
            };
        }

        /// <summary>
        /// Each of these forwards to the view model, relying on Model being the
        /// FileMenuPageViewModel set in the constructor.
        /// </summary>
        public void GoToOpenPage()
        {
            ((FileMenuPageViewModel)this.Model).GoToOpenPage();
        }

        public void GoToInfoPage()
        {
            ((FileMenuPageViewModel)this.Model).GoToInfoPage();
        }

        public void GoToExportPage()
        {
            ((FileMenuPageViewModel)this.Model).GoToExportPage();
        }

        public void GoToSharePage()
        {
            ((FileMenuPageViewModel)this.Model).GoToSharePage();
        }

        public void GoToSavePage()
        {
            ((FileMenuPageViewModel)this.Model).GoToSavePage();
        }

        public void GoToSaveAsPage()
        {
            ((FileMenuPageViewModel)this.Model).GoToSaveAsPage();
        }

        public void GoToAccountPage()
        {
            ((FileMenuPageViewModel)this.Model).GoToAccountPage();
        }
    }
}
