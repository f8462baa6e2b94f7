/*
 * Code-behind for a Confluence browse dialog page: each constructor builds a fresh view model (one
 * also keeps the dialog navigation), and every tree selection change is forwarded to the model's
 * selection-changed event.
 */
using System.Windows;
using System.Windows.Controls;
using ProcessDocumentor.Metro.DialogService;
using PD.Core.DialogService;

namespace ProcessDocumentor.Metro.Dialogs.Confluence
{
	public partial class BrowsePage
	{
		#region Contructors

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

		#endregion

		#region Event Handlers

		private void Treeview_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			treeview.BringIntoView();
			Model.Events[BrowsePageViewModel.EventSelectionChanged].Execute(e.NewValue);
		}
		#endregion
	}
}
