/*
 * Code-behind for the folder-only browse page. It creates the page's view model and, in one
 * constructor, attaches the navigation service. It passes every tree-view selection change to the
 * view model.
 */
using System.Windows;
using System.Windows.Controls;
using ProcessDocumentor.Metro.Controls;
using ProcessDocumentor.Metro.DialogService;
using PD.Core.DialogService;

namespace ProcessDocumentor.Metro.Dialogs.EasyDita
{
    /// <summary>
    /// Interaktionslogik für BrowseOnlyFolderPage.xaml
    /// </summary>
    public partial class BrowseOnlyFolderPage : DialogPage
    {
        public BrowseOnlyFolderPage()
        {
            InitializeComponent();

            Model = new BrowseOnlyFolderPageViewModel();
        }

        public BrowseOnlyFolderPage(IDialogNavigation navigation)
        {
            InitializeComponent();

            Navigation = navigation;

            Model = new BrowseOnlyFolderPageViewModel();
        }

        private void Treeview_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The tree view control is scrolled into view, then the newly selected node goes to
            // the view model's selection-changed event by its key.
            treeview.BringIntoView();
            Model.Events[BrowseOnlyFolderPageViewModel.EventSelectionChanged].Execute(e.NewValue);
        }
    }
}
