using System;

namespace ProcessDocumentor.Metro.Dialogs.Confluence
{
    /// <summary>
    /// Class: TreeViewLoadingItemViewModel
    /// </summary>
    public class TreeViewLoadingItemViewModel :
        TreeViewItemViewModel
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent">TreeViewItemViewModel.</param>
        public TreeViewLoadingItemViewModel(
            TreeViewItemViewModel parent)
            : base(parent, false)
        {
        }

        #endregion //Constructor

        #region TreeViewItemViewModel Methods

        public override object Id
        {
            get
            {
                // Every read returns a new Guid, so two reads of Id never compare equal, and this
                // placeholder cannot be looked up again by a stored Id.
                return Guid.NewGuid();
            }
        }

        /// <summary>
        /// Returns a System.String that represents the current System.Object.
        /// </summary>
        public override string ToString()
        {
            // This text is what the tree displays for the placeholder.
            return "Loading...";
        }

        #endregion //TreeViewItemViewModel Methods
    }
}
