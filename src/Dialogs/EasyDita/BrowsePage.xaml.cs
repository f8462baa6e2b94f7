/*
 * Code-behind for the file browse page. It creates the page's view model, optionally attaches
 * navigation, and forwards every tree-view selection change to the view model's selection event.
 */
using System.Windows;
using System.Windows.Controls;
using ProcessDocumentor.Metro.Controls;
using ProcessDocumentor.Metro.DialogService;
using PD.Core.DialogService;

namespace ProcessDocumentor.Metro.Dialogs.EasyDita
{
    /// <summary>
    /// Interaktionslogik für BrowsePage.xaml
    /// </summary>
    public partial class BrowsePage : DialogPage
    {
        public BrowsePage()
        {
            InitializeComponent();

            Model = new BrowsePageViewModel();
        }

        public BrowsePage(IDialogNavigation navigation)
        {
            InitializeComponent();

            Navigation = navigation;

            Model = new BrowsePageViewModel();
        }

        private void Treeview_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The tree view is scrolled into view, then the new selection goes to the view model
            // by its event key.
            treeview.BringIntoView();
            Model.Events[BrowsePageViewModel.EventSelectionChanged].Execute(e.NewValue);
        }
    }
}
