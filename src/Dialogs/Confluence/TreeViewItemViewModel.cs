/*
 * Provides lazily loaded tree nodes for the Confluence browser. A node that can have children
 * starts with a single loading placeholder, and expanding it replaces the placeholder with real
 * children fetched through LoadChildren. A preselection path of ids walks down the tree: each node
 * whose Id matches the current entry expands, and after its children load it passes the next index
 * to the matching child, until the node for the last entry is selected. SpaceResourceViewModel
 * binds a node to a Confluence space or page and can reconcile its children with the resource.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PD.Outputs.Remote.Confluence;

namespace ProcessDocumentor.Metro.Dialogs.Confluence
{
	public abstract class TreeViewItemViewModel : Bobasoft.ObservableObject
	{
		private bool _isExpanded;
		private bool _isSelected;
		private TreeViewItemViewModel _parent;
		private object _icon;
		/// <summary>
		/// Placeholder shown until real children are loaded; HasDummyChild compares against this
		/// exact instance.
		/// </summary>
		protected TreeViewItemViewModel DummyChild;
		/// <summary>
		/// Ids from the root down to the item to select, together with the position in that array
		/// that this node is matched against.
		/// </summary>
		private object[] _selectionIdPathStack;
		private int _selectionIndex;
		private Task _loading;

		protected TreeViewItemViewModel(TreeViewItemViewModel parent, bool canHaveChildren)
		{
			_parent = parent;
			Children = new ObservableCollection<TreeViewItemViewModel>();
			if (canHaveChildren)
			{
				Children.Add(DummyChild = new TreeViewLoadingItemViewModel(this));
			}
		}

		public abstract object Id { get; }

		public bool IsExpanded
		{
			get { return _isExpanded; }
			// Expanding a node also expands every ancestor, so a node deep in the tree becomes
			// visible, and the first expansion loads the real children; a load still running is not
			// started again.
			set
			{
				SetProperty(ref _isExpanded, value, "IsExpanded");

				if (_isExpanded && _parent != null)
				{
					_parent.IsExpanded = true;
				}
				if (HasDummyChild && (_loading == null || _loading.IsCompleted))
					_loading = LoadChildren();
			}
		}

		public bool IsSelected
		{
			get { return _isSelected; }
			set { SetProperty(ref _isSelected, value, "IsSelected"); }
		}

		public bool HasDummyChild
		{
			get { return Children.Count == 1 && Children[0] == DummyChild; }
		}

		public TreeViewItemViewModel Parent
		{
			get { return _parent; }
			set { SetProperty(ref _parent, value, "Parent"); }
		}

		public ObservableCollection<TreeViewItemViewModel> Children { get; private set; }

		public object Icon
		{
			get { return _icon; }
			set { SetProperty(ref _icon, value, "Icon"); }
		}

		/// <summary>
		/// The base version returns a task that does no work, so nodes without a loader still give
		/// callers something to continue from.
		/// </summary>
		public virtual Task LoadChildren()
		{
			return Task.Factory.StartNew(() => { });
		}

		public virtual void SetSelectedItem(object[] selectionIdPathStack)
		{
			SetSelectedItem(selectionIdPathStack, 0);
		}

		protected void SetSelectedItem(object[] selectionIdPathStack, int index)
		{
			_selectionIdPathStack = selectionIdPathStack;
			_selectionIndex = index;
			CheckDefaultSelection();
		}

		protected bool CheckDefaultSelection()
		{
			if (_selectionIdPathStack != null)
			{
				// Example: with ids [S, P1, P2], space S at index 0 expands, P1 at index 1 expands
				// after the space's pages load, and P2 at index 2, the last entry, is selected.
				if (_selectionIdPathStack.Length > 0 && Equals(Id, _selectionIdPathStack[_selectionIndex]))
				{
					if (_selectionIndex == _selectionIdPathStack.Length - 1)
					{
						IsSelected = true;
					}
					else
					{
						IsExpanded = true;
					}
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// After loading, the child matching the next level is found and continued from there.
		/// </summary>
		protected virtual void OnChildrenLoaded()
		{
			if (_selectionIdPathStack != null)
			{
				if (_selectionIndex + 1 < _selectionIdPathStack.Length)
				{
					// If no child carries the next id, the walk stops at this node.
					TreeViewItemViewModel nextTreeViewItemViewModel = Children.FirstOrDefault(item=> Equals(item.Id, _selectionIdPathStack[_selectionIndex + 1]));
					if (nextTreeViewItemViewModel != null)
					{
						nextTreeViewItemViewModel.SetSelectedItem(_selectionIdPathStack, _selectionIndex + 1);
					}
				}
			}
		}
	}

	public class SpaceResourceViewModel : TreeViewItemViewModel
	{
		#region Fields

		private string _name;
		private readonly IConfluenceProvider _provider;

		#endregion

		#region Constructor

		/// <summary>
		/// The two-argument form makes a root node; this form and the three-argument one always add
		/// the loading placeholder.
		/// </summary>
		public SpaceResourceViewModel(IConfluenceProvider provider, ConfluenceItem container)
			: base(null, true)
		{
			_provider = provider;
			Resource = container;
			Name = container.Title;
			Path = container.UserPath;
		}

		public SpaceResourceViewModel(IConfluenceProvider provider, ConfluenceItem container, TreeViewItemViewModel parent)
			: base(parent, true)
		{
			_provider = provider;
			Resource = container;
			Name = container.Title;
			Path = container.UserPath;
		}

		/// <summary>
		/// Here lazyLoading decides whether the placeholder is added; loaded pages pass whether
		/// they have children, so leaf pages get no expander.
		/// </summary>
		public SpaceResourceViewModel(IConfluenceProvider provider, ConfluenceItem container, TreeViewItemViewModel parent, bool lazyLoading) 
			: base(parent, lazyLoading)
		{
			_provider = provider;
			Resource = container;
			Name = container.Title;
			Path = container.UserPath;
		}

		#endregion

		#region Public Properties

		public override object Id
		{
			get { return Resource.Id; }
		}

		public string Name
		{
			get { return _name; }
			set { SetProperty(ref _name, value, "Name"); }
		}

		public string Path { get; protected internal set; }

		public ConfluenceItem Resource { get; set; }

		public ConfluenceResourceType Icon
		{
			get { return (ConfluenceResourceType)base.Icon; }
			set { base.Icon = value; }
		}

		#endregion

		#region Overridden Methods

		public override Task LoadChildren()
		{
			try
			{
				Task<ConfluencePage[]> task;
				if (Resource is ConfluenceSpace)
				{
					// A space's pages come from the provider, while a page's children come from
					// its resource in memory, wrapped in a task.
					task = _provider.GetPages(Resource as ConfluenceSpace);
				}else
				{
					task = Task.Factory.StartNew(() => Resource.Children.OfType<ConfluencePage>().ToArray());
				}

				return task.ContinueWith(t =>
				{
					// The placeholder is removed even when loading failed, leaving the node empty;
					// OnChildrenLoaded runs only after a successful load, so the selection walk
					// continues.
					Children.Remove(DummyChild);
					if (!t.IsFaulted)
					{
						foreach (var item in t.Result)
						{
							Children.Add(new SpaceResourceViewModel(_provider, item, this, item.Children.Count > 0));
						}
						OnChildrenLoaded();
					}
				}, TaskScheduler.FromCurrentSynchronizationContext());
			}
			catch (Exception)
			{
			}
		    // Reached only when starting the load throws; the caller then gets the base task that
		    // does no work.
		    return base.LoadChildren();
		}

		/// <summary>
		/// Reconciles the displayed children with Resource.Children by Id: missing pages are added,
		/// then nodes whose Id is no longer among the resource's children are removed, while
		/// existing nodes are kept along with their expansion state.
		/// </summary>
		public void RefreshChildren()
		{
			// Clear all children if there are no pages
			if (Resource.Children.Count == 0)
			{
				// With no pages at all, every node is cleared, the loading placeholder included.
				Children.Clear();
				return;
			}

			// Find pages not loaded
			var notInScreen = Resource.Children.Where(i => !Children.Any(ui => ui.Id.Equals(i.Id)));
			foreach (var page in notInScreen)
			{
				Children.Add(new SpaceResourceViewModel(_provider, page, this, page.Children.Count > 0));
			}

			// Remove all items not in pages list
			var notInPages = Children.Where(ui => !Resource.Children.Any(i => i.Id.Equals(ui.Id))).ToArray();
			foreach (var item in notInPages)
			{
				Children.Remove(item);
			}
		}

		#endregion
	}
}
