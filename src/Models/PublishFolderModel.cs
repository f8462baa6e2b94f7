/*
 * A node in a tree of publish destination folders. Name, Path and Folders raise change
 * notifications through SetProperty, while Id and ActualFolder are plain properties that notify
 * nobody.
 */
using Bobasoft;

namespace ProcessDocumentor.Metro.Models
{
    public class PublishFolderModel : ObservableObject
    {
        #region Fields (3) 

        private string _name;
        private string _path;
        private PublishFolderModel[] _folders;

        #endregion Fields 

        #region Properties (5) 

        public string Id { get; set; }


        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>The path.</value>
        public string Path
        {
            get { return _path; }
            set { SetProperty(ref _path, value); }
        }

        /// <summary>
        /// Only assigning a new array notifies; changing an element inside the current array does
        /// not.
        /// </summary>
        public PublishFolderModel[] Folders
        {
            get { return _folders; }
            set { SetProperty(ref _folders, value); }
        }

        /// <summary>
        /// Typed object, so it holds whatever folder object the caller attaches, without
        /// notification.
        /// </summary>
        public object ActualFolder { get; set; }

        #endregion Properties 
    }
}
