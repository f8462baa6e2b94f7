/*
 * Base node for tree views with lazy loading. A node built for lazy loading holds one placeholder
 * child so the tree can show an expander. Expanding the node removes the placeholder and calls
 * LoadChildren to fill Children.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Bobasoft;

namespace ProcessDocumentor.Metro.Dialogs.EasyDita
{
    public class TreeViewItemViewModel : ObservableObject
    {
        private bool _isExpanded;
        private bool _isSelected;
        private TreeViewItemViewModel _parent;      

        protected TreeViewItemViewModel DummyChild;

        public TreeViewItemViewModel(TreeViewItemViewModel parent, bool lazyLoadChildren)
        {
            _parent = parent;

            Children = new ObservableCollection<TreeViewItemViewModel>();

            // DummyChild has no parent and no children. It is kept in a field so HasDummyChild can
            // recognise it by reference.
            if (lazyLoadChildren)
                Children.Add(DummyChild = new TreeViewItemViewModel(null, false));
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                SetProperty(ref _isExpanded, value);

                // Expanding a node sets IsExpanded on its parent, which repeats up to the root, so
                // every ancestor opens and loads its own lazy children.
                if (_isExpanded && _parent != null)
                    _parent.IsExpanded = true;

                // The placeholder is removed before LoadChildren runs. This happens on any set
                // while the placeholder is present, and the set does not wait for the returned
                // task.
                if (HasDummyChild)
                {
                    Children.Remove(DummyChild);
                    LoadChildren();
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                SetProperty(ref _isSelected, value);
            }
        }


        public bool HasDummyChild
        {
            // True only when the single child is the placeholder itself. Once real children are
            // added or the placeholder is removed, it is false.
            get { return this.Children.Count == 1 && this.Children[0] == DummyChild; }
        }

        public TreeViewItemViewModel Parent
        {
            get { return _parent; }
            set { SetProperty(ref _parent, value); }
        }

        public ObservableCollection<TreeViewItemViewModel> Children { get; private set; }

        /// <summary>
        /// The base version returns a task that runs an empty action. Because the method is
        /// virtual, derived nodes can override it to fill Children.
        /// </summary>
        public virtual Task LoadChildren()
        {
            return Task.Factory.StartNew(() => 
            {
            });             
        }        
    }
}
