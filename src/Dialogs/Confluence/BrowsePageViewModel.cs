/*
 * Drives a dialog for picking a Confluence page from a tree of spaces and pages. On navigation it
 * reads the account, callback and optional preselected item from the context options. It resolves
 * a provider for the account and fills Repositories with one root node per space, each asked to
 * reveal the preselected path. Selection changes from the view enable OK only for pages, and page
 * creation for spaces or pages. OK hands the selection to the callback and closes the dialog when
 * it returns true; creating a page adds it under the selected node and selects it.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Bobasoft;
using Bobasoft.Presentation;
using ProcessDocumentor.Metro.DialogService;
using ProcessDocumentor.Metro.Models;
using PD.Core.DialogService;
using PD.Core.PDSettings;
using PD.Core.PDSettings.Accounts;
using static PD.Core.PDSettings.AppSettings;
using PD.Core.UI;
using PD.Outputs.Remote.Confluence;

namespace ProcessDocumentor.Metro.Dialogs.Confluence
{
	public class BrowsePageViewModel : DialogPageModel
	{
		/// <summary>
		/// Keys under which Initialize registers the event and commands; the view raises the
		/// selection event by this key.
		/// </summary>
		public const string EventSelectionChanged = "selection.changed";
		public const string CommandOk = "ok";
		public const string CommandCancel = "cancel";
		public const string CommandCreateFolder = "create.folder";

		private SpaceResourceViewModel _selectedItem;
		private ISettingsManager _settings;
		private ConfluenceAccount _account;
		private Func<SpaceResourceViewModel, bool> _callback;
		private IConfluenceProvider _provider;
		/// <summary>
		/// Item passed as "selected" in the navigation options; its ancestor ids drive the initial
		/// expansion of the tree.
		/// </summary>
		private ConfluenceItem _alreadySelected;

		public BrowsePageViewModel()
		{
			Repositories = new ObservableCollection<SpaceResourceViewModel>();

			// At design time no container is queried, so the settings manager stays unset.
			if (ClientEnvironment.IsInDesignMode)
				return;

			_settings = Bobasoft.IoC.Resolve<ISettingsManager>();
		}

		#region Public Properties

		public SpaceResourceViewModel SelectedItem
		{
			get { return _selectedItem; }
			set { SetProperty(ref _selectedItem, value, "SelectedItem"); }
		}

		public ObservableCollection<SpaceResourceViewModel> Repositories { get; private set; }

		#endregion

		#region Protected Methods

		protected override void Initialize()
		{
			base.Initialize();

			// The OK and create commands are registered here, and CheckInfo then sets their
			// enabled state on each selection.
			AddEvent<SpaceResourceViewModel>(EventSelectionChanged, OnSelectionChanged);
			AddCommand(CommandOk, DoOk, false, true);
			AddCommand(CommandCancel, DoCancel);
			AddCommand(CommandCreateFolder, DoCreatePage, false, true);
		}

		private void OnSelectionChanged(SpaceResourceViewModel item)
		{
			SelectedItem = item;
			CheckInfo();
		}

		private void CheckInfo()
		{
			// Null-conditional access makes both flags false when nothing is selected. Example:
			// selecting a space enables page creation but leaves OK disabled; selecting a page
			// enables both.
			bool isSpaceOrPage = SelectedItem?.Resource is ConfluenceSpace || SelectedItem?.Resource is ConfluencePage;
			bool isPage = isSpaceOrPage && SelectedItem.Resource is ConfluencePage;

			ChangeCommandState(CommandOk, isPage);
			ChangeCommandState(CommandCreateFolder, isSpaceOrPage);
		}

		#endregion

		#region Commands

		private void DoOk()
		{
			if (SelectedItem == null)
			{
				PDMessageBox.Info("Incorrect", "You need to select a folder");
			}

			// The dialog closes only when the callback accepts the selection.
			if (_callback(SelectedItem))
				Page.Navigation.Close(new NavigationContext(new object()));
		}

		private void DoCancel()
		{
			Page.Navigation.Close(new NavigationContext(new object()));
		}

		private void DoCreatePage()
		{
			// Asks for a page name and creates the page as a child of the selected space or page.
			PDMessageBox.Input("Create page", "Page name:", "", (string newName, MessageBoxResult result) =>
	 			{
	 				if (result == MessageBoxResult.Ok)
	 				{
	 					ConfluencePage page = new ConfluencePage();
	 					// The entered name is normalized by the helper before it is used as the
	 					// title, as the prompt text describes.
	 					page.Title = PD.Outputs.Remote.EasyDita.EasyDitaHelper.ToValidName(newName);
							
	 					ConfluenceItem resource = SelectedItem.Resource;
	 					Task<ConfluencePage> task = null;
	 					// The selected node's resource type picks which provider overload creates
	 					// the page; any other type throws.
	 					if (resource is ConfluencePage)
	 					{
	 						task = _provider.CreatePage((resource as ConfluencePage), page.Title);
	 					}
	 					else if (resource is ConfluenceSpace)
	 					{
	 						task = _provider.CreatePage((resource as ConfluenceSpace), page.Title);
	 					}
	 					else
	 					{
	 						throw new InvalidOperationException("Unsupported resource type");
	 					}

	 					IsBusy = true;
	 					// The continuation runs on the captured UI context, so the busy flag and
	 					// the tree collections are changed on the UI thread.
	 					task.ContinueWith(t =>
	 					{
	 						IsBusy = false;
	 						if (t.IsFaulted)
	 						{
	 							PDMessageBox.Error("Create page", "Failed while creating page.");
	 							return;
	 						}

	 						// Only reload on root and page containers
	 						if (resource is ConfluencePage || (SelectedItem.IsExpanded && resource is ConfluenceSpace))
	 						{
	 							// A page, or a space that is already expanded, has its children
	 							// reconciled in place from the resource; the new page is then
	 							// found by comparing each child Id with the created page Id as a
	 							// string.
	 							SelectedItem.RefreshChildren();
	 
	 							TreeViewItemViewModel target = SelectedItem.Children.FirstOrDefault(c=> c.Id.Equals(t.Result.Id.ToString()));
	 							if (target != null)
	 							{
	 								// Expand container
	 								SelectedItem.IsExpanded = true;
	 
	 								// Automatically select new page
	 								target.IsSelected = true;
	 							}
	 						}
	 						else
	 						{
	 							// A collapsed space has its pages fetched from the provider first,
	 							// and the lookup of the new page waits for that load to finish.
	 							SelectedItem.LoadChildren().ContinueWith(t1 =>
	 							{
									TreeViewItemViewModel target = SelectedItem.Children.FirstOrDefault(c => c.Id.Equals(t.Result.Id.ToString()));
	 								if (target != null)
	 								{
	 									// Expand container
	 									SelectedItem.IsExpanded = true;
	 
	 									// Automatically select new page
	 									target.IsSelected = true;
	 								}
	 							}, TaskScheduler.FromCurrentSynchronizationContext());
	 						}
	 					}, TaskScheduler.FromCurrentSynchronizationContext());
	 				}
	 				// The input handler returns true whether or not the user confirmed.
	 				return true;
	 			}, "To ensure compatibility with other tools Confluence can only allow letters, numbers, underscores and dashes in folder names. Unallowed characters will be automatically removed, and spaces converted to underscores.");
		}

		#endregion

		#region Overridden Methods

		protected internal override void OnNavigatedTo(NavigationContext context)
		{
			if (context.Options["account"] == null || context.Options["callback"] == null)
			{
				PDMessageBox.Warning("Dialog couldn't be opened", "Account or Callback parameters haven't been specified.");
			}

			var accountModel = (AccountModel)context.Options["account"];
			_callback = (Func<SpaceResourceViewModel, bool>)context.Options["callback"];
			// The account is matched by Id among the connected accounts in settings; the as-cast
			// yields null for a match that is not a Confluence account.
			_account = _settings.Get<Accounts>().ConnectedAccounts.FirstOrDefault(a => a.Id == accountModel.Id) as ConfluenceAccount;
			_provider = IoC.Resolve<IConfluenceProviderFactory>().GetProvider(_account);
			_alreadySelected = context.Options["selected"] as ConfluenceItem;

			object[] selectedIdPathStack = null;
			if (_alreadySelected != null)
			{
				// The preselected item's path is reduced to an array of ids; every space node
				// receives it, and only the one whose Id equals the first entry starts expanding
				// toward the item.
				selectedIdPathStack = _alreadySelected.GetPathStack().Select(i => i.Id).ToArray();
			}
			
			IsBusy = true;
			_provider.GetSpaces().ContinueWith(t =>
			{
				IsBusy = false;
				if (!t.IsFaulted)
				{
					// Spaces are shown sorted by title.
					foreach (var repository in t.Result.OrderBy(r => r.Title))
					{
						var viewModel = new SpaceResourceViewModel(_provider, repository);
						Repositories.Add(viewModel);
						
						viewModel.SetSelectedItem(selectedIdPathStack);
					}
				}
				else
				{
					PDMessageBox.Error("Internet connection", "Repositories couldn't be loaded. Please check your Internet connection.");
					// When loading the spaces fails, the error is shown and the dialog closes.
					DoCancel();
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
		}
		#endregion

		/// <summary>
		/// Builds a sample tree of two spaces, the first expanded with nested pages; calls to it
		/// are compiled only in DEBUG builds.
		/// </summary>
		[Conditional("DEBUG")]
		private void InitializeDesignTime()
		{
			var expandedCont = new SpaceResourceViewModel(null, new ConfluenceSpace() {Title = "Container 1"}) { IsExpanded = true };
			var innerCont = new SpaceResourceViewModel(null, new ConfluenceSpace() { Title = "InnerContainer 1"});
			innerCont.Children.Add(new SpaceResourceViewModel(null, new ConfluencePage {Title = "resource.dita"}, innerCont));
			innerCont.IsExpanded = true;
			innerCont.Children.Add(new SpaceResourceViewModel(null, new ConfluencePage { Title = "resource.xml" }, innerCont));
			innerCont.Children.Add(new SpaceResourceViewModel(null, new ConfluencePage { Title = "resource123.xml" }, innerCont));
			expandedCont.Children.Add(innerCont);
			Repositories.Add(expandedCont);
			Repositories.Add(new SpaceResourceViewModel(null, new ConfluenceSpace() { Title = "Container 2" }));
		}
	}
}
