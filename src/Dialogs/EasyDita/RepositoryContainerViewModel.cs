/*
 * Builds a tree node for a repository folder that fills its children from the provider on demand.
 * Sub-container nodes come first and resource nodes second, each group sorted by name.
 * SetDefaultSelection stores a path of items and an index. When the content arrives, the item at
 * that index is looked up among the new children. A matching resource is selected, or the folder
 * itself if none matches. A matching folder is handed the path with the next index, then selected
 * if this was the last step or expanded otherwise.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Bobasoft;
using PD.Outputs.Remote.EasyDita;

namespace ProcessDocumentor.Metro.Dialogs.EasyDita
{
    public class RepositoryContainerViewModel : TreeViewItemViewModel
    {
        private string _name;

        private IEasyDitaProvider _provider;
        private RepositoryItem[] _selectionPathStack;
        private int _defaultSelectionIndex;

        /// <summary>
        /// Root-node constructor: passes a null parent to the base.
        /// </summary>
        public RepositoryContainerViewModel(IEasyDitaProvider provider, RepositoryContainer container)
            : base(null, true)
        {
            _provider = provider;
            this.Container = container;
            this.Name = container.Name;
        }

        public RepositoryContainerViewModel(IEasyDitaProvider provider, RepositoryContainer container, TreeViewItemViewModel parent)
            : base(parent, true)
        {
            _provider = provider;
            this.Container = container;
            this.Name = container.Name;
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value, "Name"); }
        }

        public RepositoryContainer Container { get; set; }

        public override Task LoadChildren()
        {
            try
            {
                // Cleared before the request so a repeated load does not append a second copy of
                // the children.
                this.Children.Clear();

                // The continuation runs on the synchronization context captured here, so Children
                // is changed on the calling thread. Without such a context,
                // FromCurrentSynchronizationContext throws, and the catch below handles it.
                return _provider.GetContent(Container, null).ContinueWith(t =>
                {
                    // A failed or cancelled request adds nothing.
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        foreach (var subContainer in t.Result.OfType<RepositoryContainer>().OrderBy(r => r.Name))
                        {
                            this.Children.Add(new RepositoryContainerViewModel(_provider, subContainer, this));
                        }
                        foreach (var resource in t.Result.OfType<RepositoryResource>().OrderBy(r => r.Name))
                        {
                            this.Children.Add(new RepositoryResourceViewModel(_provider, resource, this));
                        }
                        // Runs only when a path was stored and the index still points inside it.
                        // For example, a path of length 2 with index 2 does nothing.
                        if (_selectionPathStack != null && _defaultSelectionIndex < _selectionPathStack.Length)
                        {
                            if (_selectionPathStack != null && _selectionPathStack[_defaultSelectionIndex] is RepositoryResource)
                            {
                                var selection = this.Children.OfType<RepositoryResourceViewModel>().FirstOrDefault(ch => ch.Resource.Name == _selectionPathStack[_defaultSelectionIndex].Name);
                                if (selection != null)
                                {
                                    selection.IsSelected = true;
                                }
                                else
                                {
                                    this.IsSelected = true;
                                }
                            }
                            else
                            {
                                // Folders are matched by Id, while resources above are matched by
                                // Name.
                                var selection = this.Children.OfType<RepositoryContainerViewModel>().FirstOrDefault(ch => ch.Container.Id == _selectionPathStack[_defaultSelectionIndex].Id);
                                if (selection != null)
                                {
                                    // Hands the child the same path with the next index, so the
                                    // child matches the following item when its own children load.
                                    selection.SetDefaultSelection(_selectionPathStack, _defaultSelectionIndex + 1);

                                    // With a path of length 3, index 2 is the last step, so the
                                    // match is selected. At index 0 or 1 it is expanded instead.
                                    if (_defaultSelectionIndex == _selectionPathStack.Length - 1)
                                    {
                                        selection.IsSelected = true;
                                    }
                                    else
                                    {
                                        selection.IsExpanded = true;
                                    }
                                }
                            }
                        }
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception)
            {
                // Reached only when something throws before a task is returned, such as a missing
                // synchronization context.
                return base.LoadChildren();
            }
        }

        /// <summary>
        /// Only stores the values. It must be called before LoadChildren runs for the path to take
        /// effect.
        /// </summary>
        public void SetDefaultSelection(RepositoryItem[] selectedPathStack, int index)
        {
            _selectionPathStack = selectedPathStack;
            _defaultSelectionIndex = index;
        }
    }
}
