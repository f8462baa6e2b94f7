/*
 * Holds the selection state for the file menu's publishing pages. FileMenuOptionsModel is an empty
 * bindable base, and FileMenuPublishing is a static container whose two nested classes derive from
 * it. Each nested class records the chosen account and the chosen destination.
 */
using System.Collections.ObjectModel;
using Bobasoft;
using ProcessDocumentor.Metro.Dialogs.Confluence;

namespace ProcessDocumentor.Metro.Models
{
    public class FileMenuOptionsModel : ObservableObject
    {
    }

    public static class FileMenuPublishing
    {
        /// <summary>
        /// SelectedAccount and SelectedPage are both null until set, since the constructor assigns
        /// nothing.
        /// </summary>
        public class Confluence : FileMenuOptionsModel
        {
            private AccountModel _selectedAccount;
            private SpaceResourceViewModel _selectedPage;

            public AccountModel SelectedAccount
            {
                get { return _selectedAccount; }
                set { SetProperty(ref _selectedAccount, value); }
            }

            public SpaceResourceViewModel SelectedPage
            {
                get { return _selectedPage; }
                set { SetProperty(ref _selectedPage, value); }
            }

            public Confluence()
            {
            }
            
        }

        public class EasyDita : FileMenuOptionsModel
        {
            private AccountModel _selectedAccount;
            private PublishPathModel _selectedPath;
            private ObservableCollection<PublishFolderModel> _recentFolders;
            private bool _autogenerateAssetsFolder;
            private PublishFolderModel _assetsFolder;

            /// <summary>
            /// Only AutogenerateAssetsFolder gets a default, true. RecentFolders starts as null
            /// rather than an empty collection, so a consumer must assign it before adding any
            /// folders.
            /// </summary>
            public EasyDita()
            {
                AutogenerateAssetsFolder = true;
            }

            public AccountModel SelectedAccount
            {
                get { return _selectedAccount; }
                set { SetProperty(ref _selectedAccount, value); }
            }

            public PublishPathModel SelectedPath
            {
                get { return _selectedPath; }
                set { SetProperty(ref _selectedPath, value); }
            }

            public ObservableCollection<PublishFolderModel> RecentFolders
            {
                get { return _recentFolders; }
                set { SetProperty(ref _recentFolders, value); }
            }

            public bool AutogenerateAssetsFolder 
            {
                get { return _autogenerateAssetsFolder; }
                set { SetProperty(ref _autogenerateAssetsFolder, value); }
            }
            /// <summary>
            /// Kept separately from AutogenerateAssetsFolder: setting one of them does not change
            /// the other.
            /// </summary>
            public PublishFolderModel AssetsFolder
            {
                get { return _assetsFolder; }
                set { SetProperty(ref _assetsFolder, value); }
            }
        }
    }
}
