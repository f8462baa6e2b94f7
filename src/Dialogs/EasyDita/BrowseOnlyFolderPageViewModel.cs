/*
 * Runs a dialog page where the user picks one folder in an easyDITA repository tree and passes it
 * to a callback supplied by the caller. OnNavigatedTo must run before OK or Create folder are
 * used. It reads the account, the callback and an optional preselected folder from the navigation
 * options, builds a provider with credentials, and loads the repositories into Repositories. Tree
 * selections arrive through OnSelectionChanged, which stores SelectedItem and enables OK and
 * Create folder only for folder nodes. DoOk hands the chosen container to the callback, and
 * DoCreateFolder adds a subfolder under the selection, then reloads the node and selects the new
 * folder.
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
using ProcessDocumentor.Metro.Models;
using PD;
using PD.Outputs.Remote.EasyDita;

namespace ProcessDocumentor.Metro.Dialogs.EasyDita
{
    public class BrowseOnlyFolderPageViewModel : DialogPageModel
    {
        public const string EventSelectionChanged = "selection.changed";
        public const string CommandOk = "ok";
        public const string CommandCancel = "cancel";
        public const string CommandCreateFolder = "create.folder";

        private TreeViewItemViewModel _selectedItem;
        private PD.Core.PDSettings.ISettingsManager _settings;
        private EasyDitaAccount _account;
        /// <summary>
        /// Decides what OK does. It receives the chosen container, or null when no folder node is
        /// selected, and returns whether the dialog may close.
        /// </summary>
        private Func<RepositoryContainer, bool> _callback;
        private EasyDitaCredentials _credentials;
        private IEasyDitaProvider _provider;
        /// <summary>
        /// The folder the caller preselected, and its path stack. The stack stays null when no
        /// folder was passed, which skips the preselection step while repositories load.
        /// </summary>
        private RepositoryContainer _alreadySelected;
        private RepositoryItem[] _selectedPathStack;

        public BrowseOnlyFolderPageViewModel()
        {
            Repositories = new ObservableCollection<RepositoryContainerViewModel>();

            // Settings are resolved only outside the designer, so in design mode _settings stays
            // null.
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

        public ObservableCollection<RepositoryContainerViewModel> Repositories { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            // The event and command keys are the constants above. The page's code-behind raises
            // EventSelectionChanged by the same key, so both sides must keep the same string.
            AddEvent<TreeViewItemViewModel>(EventSelectionChanged, OnSelectionChanged);
            AddCommand(CommandOk, DoOk, false, true);
            AddCommand(CommandCancel, DoCancel);
            AddCommand(CommandCreateFolder, DoCreateFolder, false, true);

            // InitializeDesignTime is marked Conditional("DEBUG"), so this call is compiled only
            // in builds that define DEBUG, where it adds a sample tree to Repositories.
            InitializeDesignTime();
        }

        private void OnSelectionChanged(TreeViewItemViewModel item)
        {
            SelectedItem = item;

            CheckInfo();
        }

        private void CheckInfo()
        {
            var valid = false;

            // Only folder nodes (RepositoryContainerViewModel) count. A resource node or no
            // selection disables both OK and Create folder.
            if (SelectedItem is RepositoryContainerViewModel)
            {
                valid = true;
            }

            ChangeCommandState(CommandOk, valid);
            ChangeCommandState(CommandCreateFolder, valid);
        }

        private void DoOk()
        {
            if (SelectedItem == null)
            {
                PDMessageBox.Info("Incorrect", "You need to select a folder");
            }

            // container stays null unless a folder node is selected; the callback receives that
            // null as well.
            RepositoryContainer container = null;
            if (SelectedItem is RepositoryContainerViewModel)
            {
                container = ((RepositoryContainerViewModel)SelectedItem).Container;
            }

            // The callback's return value decides whether the dialog closes. When it returns
            // false, the dialog stays open so the user can choose again.
            if (_callback(container))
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
                             var newFolder = new RepositoryContainer { Name = EasyDitaHelper.ToValidName(newName, null) };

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
                                                              // looked up. Expanding the parent and selecting that
                                                              // child brings the new folder into view.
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

        protected void CheckSelection()
        {

        }
        protected internal override void OnNavigatedTo(NavigationContext context)
        {
            // The options must supply "account" as an AccountModel and "callback"; "selected" is
            // optional. The account is looked up again by Id among the stored connected accounts,
            // so login, password and host come from settings, not from the passed model.
            var inputaccount = (AccountModel)context.Options["account"];
            _callback = (Func<RepositoryContainer, bool>)context.Options["callback"];
            _account = _settings.Get<PD.Core.PDSettings.AppSettings.Accounts>().ConnectedAccounts.FirstOrDefault(a => a.Id == inputaccount.Id) as EasyDitaAccount;
            _credentials = new EasyDitaCredentials(_account.Login, _account.Password, _account.HostName);
            // The provider resolved from the container is bound to this account's credentials, and
            // every later call on _provider in this page goes through it.
            _provider = IoC.Resolve<IEasyDitaProvider>().WithCredentials(_credentials);
            _alreadySelected = context.Options["selected"] as RepositoryContainer;
            if (_alreadySelected != null)
            {
                _selectedPathStack = _alreadySelected.GetPathStack();
            }

            // Repositories load asynchronously. The continuation runs on the synchronization
            // context captured here, so the bound Repositories collection is filled on that
            // thread.
            _provider.GetRepositories().ContinueWith(t =>
                                                         {
                                                             if (!t.IsFaulted)
                                                             {
                                                                 // Repositories are added in name order. Element 0 of
                                                                 // the path stack is matched against each
                                                                 // repository's Id. On a match, the whole stack is
                                                                 // passed on with start index 1 and the node is
                                                                 // expanded. Example: for a stack [repository R,
                                                                 // folder A, folder B], R's node receives index 1,
                                                                 // which points at A.
                                                                 foreach (
                                                                     var r in
                                                                         t.Result.OrderBy(r => r.Name))
                                                                 {                                             
                                                                     var vm = new RepositoryContainerViewModel(_provider, r);
                                                                     Repositories.Add(vm);

                                                                     if (_selectedPathStack != null)
                                                                     {
                                                                         if (r.Id == _selectedPathStack[0].Id)
                                                                         {
                                                                             vm.SetDefaultSelection(_selectedPathStack,1);
                                                                             vm.IsExpanded = true;
                                                                         }
                                                                     }
                                                                 }

                                                                 CheckSelection();
                                                             }
                                                             else
                                                             {
                                                                 // When loading fails, the user is told and DoCancel
                                                                 // closes the dialog, because there is nothing to
                                                                 // browse.
                                                                 PDMessageBox.Error("Internet connection", "Repositories couldn't be loaded. Please check your internet connection.");
                                                                 DoCancel();
                                                             }
                                                         }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        [Conditional("DEBUG")]
        private void InitializeDesignTime()
        {
            // Builds a fixed sample tree with null providers: "Container 1" holds "InnerContainer
            // 1" with the resources resource.dita and resource.xml, and "Container 2" follows as a
            // second root.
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
