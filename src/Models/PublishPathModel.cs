using Bobasoft;

namespace ProcessDocumentor.Metro.Models
{
    /// <summary>
    /// A chosen publish destination: display name and path, plus the provider container and folder
    /// node it came from.
    /// </summary>
    public class PublishPathModel: ObservableObject
    {
        #region Fields (2) 

        private string _name;
        private string _path;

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
        /// Provider-specific container object, untyped; not observable.
        /// </summary>
        public object ActualContainer { get; set; }

        public PublishFolderModel PublishFolder { get; set; }

        #endregion Properties 
    }
}
