/*
 * Runs a dialog page where the user picks a location in an easyDITA repository tree plus a file
 * name, and passes both to a callback supplied by the caller. OnNavigatedTo must run first. It
 * reads the account, the callback and an optional preselected resource, fills FileName, builds a
 * provider with credentials, and loads the repositories asynchronously. Tree selections arrive
 * through OnSelectionChanged: choosing a file copies its name into FileName, and CheckInfo
 * re-evaluates the commands after every selection or name change. DoOk resolves the target folder
 * from the selection, and DoCreateFolder adds a subfolder under a selected folder.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Bobasoft;
using Bobasoft.Presentation;
using PD.Core.DialogService;
using PD.Core.UI;
using ProcessDocumentor.Metro.DialogService;
using ProcessDocumentor.Metro.Helpers;
using ProcessDocumentor.Metro.Models;
using PD;
using PD.Outputs.Remote.EasyDita;

namespace ProcessDocumentor.Metro.Dialogs.EasyDita
{
    public class BrowsePageViewModel : DialogPageModel
    {
        public const string EventSelectionChanged = "selection.changed";
        public const string CommandOk = "ok";
        public const string CommandCancel = "cancel";
        public const string CommandCreateFolder = "create.folder";

        private TreeViewItemViewModel _selectedItem;
        private string _fileName;
        private PD.Core.PDSettings.ISettingsManager _settings;
        private EasyDitaAccount _account;
        /// <summary>
        /// Decides what OK does. It receives the target container and the file name, and returns
        /// whether the dialog may close.
        /// </summary>
        private Func<RepositoryContainer, string, bool> _callback;
        private EasyDitaCredentials _credentials;
        private IEasyDitaProvider _provider;
        /// <summary>
        /// The resource preselected by the caller. Its path stack drives the initial tree
        /// selection, and its name becomes the initial FileName.
        /// </summary>
        private RepositoryResource _alreadySelected;
        private RepositoryItem[] _selectedPathStack;

        public BrowsePageViewModel()
        {
            Repositories = new ObservableCollection<RepositoryContainerViewModel>();

            if (!ClientEnvironment.IsInDesignMode)
            {
                _settings = IoC.Resolve<PD.Core.PDSettings.ISettingsManager>();
            }
        }

        public TreeViewItemViewModel SelectedItem
        {
            get { return _selectedItem; }
            set { SetProperty(ref _selectedItem, value); }
        }

        /// <summary>
        /// The file name bound to the page. Every set re-runs CheckInfo, so editing or clearing the
        /// name enables or disables OK straight away.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set
            {
                SetProperty(ref _fileName, value);

                CheckInfo();
            }
        }

        public ObservableCollection<RepositoryContainerViewModel> Repositories { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            AddEvent<TreeViewItemViewModel>(EventSelectionChanged, OnSelectionChanged);
            AddCommand(CommandOk, DoOk, false, true);
            AddCommand(CommandCancel, DoCancel);
            AddCommand(CommandCreateFolder, DoCreateFolder, false, true);
        }

        private void OnSelectionChanged(TreeViewItemViewModel item)
        {
            SelectedItem = item;

            // Selecting a file node overwrites FileName with that file's name. Selecting a folder
            // leaves the typed name as it is.
            if (SelectedItem is RepositoryResourceViewModel)
            {
                var resource = (RepositoryResourceViewModel) SelectedItem;
                FileName = resource.Resource.Name;
            }
            // This extra CheckInfo call matters when a folder is selected: FileName does not
            // change then, so its setter does not re-evaluate the commands.
            CheckInfo();
        }

        /// <summary>
        /// Folders and files both count as a valid location; OK additionally requires a file name.
        /// Create folder needs a folder to create in.
        /// </summary>
        private void CheckInfo()
        {
            var valid = false;

            if (SelectedItem is RepositoryContainerViewModel)
            {
                valid = true;
            }
            else
            if (SelectedItem is RepositoryResourceViewModel)
            {
                valid = true;
            }

            // Example: with a file node selected and FileName "resource.dita", OK is enabled and
            // Create folder is disabled. Clearing the name disables OK again.
            ChangeCommandState(CommandOk, valid && !string.IsNullOrEmpty(FileName));
            ChangeCommandState(CommandCreateFolder, SelectedItem is RepositoryContainerViewModel);
        }

        private void DoOk()
        {
            if (SelectedItem == null)
            {
                PDMessageBox.Info("Incorrect", "You need to select a folder");
            }

            // A folder selection is used as the target directly.
            RepositoryContainer container = null;
            if (SelectedItem is RepositoryContainerViewModel)
            {
                container = ((RepositoryContainerViewModel)SelectedItem).Container;
            }
            else
            if (SelectedItem is RepositoryResourceViewModel)
            {
                // For a file selection, the target is the folder that holds it. The cast requires
                // the file node's parent to be a RepositoryContainerViewModel.
                container = ((RepositoryContainerViewModel)SelectedItem.Parent).Container;
            }

            // The dialog closes only when the callback accepts the container and name. When it
            // returns false, the dialog stays open.
            if (_callback(container, FileName))
            {
                Page.Navigation.Close(new NavigationContext(new {}));
            }
        }

        private void DoCancel()
        {
            Page.Navigation.Close(new NavigationContext(new {}));
        }

        private void DoCreateFolder()
        {
            PDMessageBox.Input("Create folder", "Folder name:", "",
                     (newName, result) =>
                     {
                         if (result == MessageBoxResult.OK)
                         {
                             // The typed name goes through ToValidName first, so the folder that
                             // is created can have a different name than the one typed.
                             var newFolder = new RepositoryContainer() { Name = EasyDitaHelper.ToValidName(newName, null)};
                         
                             if (SelectedItem is RepositoryContainerViewModel)
                             {
                                 // The folder is created inside the selected container. The
                                 // continuation uses the current synchronization context, so the
                                 // message box and the tree updates run on the thread that started
                                 // the call.
                                 _provider.CreateFolder(((RepositoryContainerViewModel)SelectedItem).Container, newFolder, null).
                                     ContinueWith(t =>
                                                      {
                                                          if (t.IsFaulted)
                                                          {
                                                              PDMessageBox.Error("Create folder",
                                                                                 "Failed while creating folder.");
                                                          }
                                                          else
                                                          {
                                                              // On success the selected node's children are
                                                              // reloaded. Then the child whose Container.Id equals
                                                              // the Id of the folder returned by CreateFolder is
                                                              // looked up, and the parent is expanded and that
                                                              // child selected to show it.
                                                              SelectedItem.LoadChildren().ContinueWith(t1 =>
                                                                                                           {
                                                                                                               var container = SelectedItem.Children.OfType<RepositoryContainerViewModel>().FirstOrDefault(c => c.Container.Id == t.Result.Id);

                                                                                                               SelectedItem.IsExpanded = true;
                                                                                                               if (container != null)
                                                                                                                   container.IsSelected = true;
                                                                                                           });
                                                          }
                                                      }, TaskScheduler.FromCurrentSynchronizationContext());
                             }
                         }

                         return true;
                     }, "To ensure compatibility with other tools easyDITA can only allow letters, numbers, underscores and dashes in folder names. Unallowed characters will be automatically removed, and spaces converted to underscores.");
        }
        protected internal override void OnNavigatedTo(NavigationContext context)
        {
            if (context.Options["account"] == null || context.Options["callback"] == null)
            {
                PDMessageBox.Warning("Dialog couldn't be opened", "Account or Callback parameters haven't been specified.");
            }

            // "account" must be an AccountModel and "callback" must match the container-and-name
            // signature. "selected" is optional and is read as a RepositoryResource.
            var inputaccount = (AccountModel)context.Options["account"];
            _callback = (Func<RepositoryContainer, string, bool>)context.Options["callback"];
        
            // The account is looked up again by Id among the stored connected accounts, and its
            // login, password and host build the credentials for the provider.
            _account = _settings.Get<PD.Core.PDSettings.AppSettings.Accounts>().ConnectedAccounts.FirstOrDefault(a => a.Id == inputaccount.Id) as EasyDitaAccount;
            _credentials = new EasyDitaCredentials(_account.Login, _account.Password, _account.HostName);
            _provider = IoC.Resolve<IEasyDitaProvider>().WithCredentials(_credentials);
            _alreadySelected = context.Options["selected"] as RepositoryResource;
            if (_alreadySelected != null)
            {
                // The path stack steers the initial selection once repositories load, and the
                // resource's own name becomes FileName.
                _selectedPathStack = _alreadySelected.GetPathStack();
                FileName = _alreadySelected.Name;
            }
            else
            {
                // Without a preselected resource, the default name is generated from the current
                // document's name with a ".dita" extension and then sanitized. FileName is set
                // before any node is selected, so CheckInfo leaves OK disabled at this point.
                FileName = EasyDitaHelper.ToValidName(FileUtility.GenerateFileName(Global.CurrentDocument.Name, ".dita"), ".dita");
            }

            // Repositories load asynchronously. The continuation runs on the captured
            // synchronization context, so the bound Repositories collection is filled on that
            // thread.
            _provider.GetRepositories().ContinueWith(t =>
                                                         {
                                                             if (!t.IsFaulted)
                                                             {
                                                                 foreach (
                                                                     var r in
                                                                         t.Result.OrderBy(r => r.Name))
                                                                 {                                             
                                                                     var vm = new RepositoryContainerViewModel(_provider, r);
                                                                     Repositories.Add(vm);

                                                                     if (_selectedPathStack != null)
                                                                     {
                                                                         // Element 0 of the path stack is matched against
                                                                         // each repository's Id. The matching node receives
                                                                         // the whole stack with start index 1 and is
                                                                         // expanded. Example: for [repository R, folder A,
                                                                         // file F], index 1 points at A.
                                                                         if (r.Id == _selectedPathStack[0].Id)
                                                                         {
                                                                             vm.SetDefaultSelection(_selectedPathStack,1);

                                                                             vm.IsExpanded = true;
                                                                         }
                                                                     }
                                                                 }
                                                             }
                                                             else
                                                             {
                                                                // When loading fails, the user is told and DoCancel
                                                                // closes the dialog.
                                                                PDMessageBox.Error("Internet connection", "Repositories couldn't be loaded. Please check your internet connection.");
                                                                DoCancel();
                                                             }
                                                         }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        [Conditional("DEBUG")]
        private void InitializeDesignTime()
        {
            var expandedCont = new RepositoryContainerViewModel(null, new Repository { Name = "Container 1" })
                            {
                                IsExpanded = true
                            };
            var innerCont = new RepositoryContainerViewModel(null, new RepositoryContainer
                {
                    Name="InnerContainer 1"
                });
            innerCont.Children.Add(new RepositoryResourceViewModel(null, new RepositoryResource { Name = "resource.dita"}, innerCont));
            innerCont.IsExpanded = true;
            innerCont.Children.Add(new RepositoryResourceViewModel(null, new RepositoryResource { Name = "resource.xml" }, innerCont));
            expandedCont.Children.Add(innerCont);
            Repositories.Add(expandedCont);
            Repositories.Add(new RepositoryContainerViewModel(null, new Repository { Name = "Container 2" }));
        }
    }
}
