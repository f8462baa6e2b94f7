using System.Collections.Generic;

namespace PD.Outputs.Remote.EasyDita
{
    /// <summary>
    /// An item of an easyDITA repository: a folder or a file, linked to the folder holding it.
    /// </summary>
    public abstract class RepositoryItem
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public RepositoryContainer Parent { get; set; }

        /// <summary>
        /// The items from the repository down to this one, root first.
        /// </summary>
        public RepositoryItem[] GetPathStack()
        {
            var stack = new List<RepositoryItem>();
            for (RepositoryItem item = this; item != null; item = item.Parent)
            {
                stack.Insert(0, item);
            }

            return stack.ToArray();
        }
    }

    /// <summary>
    /// A folder; Path is its place in the server, such as "/repository/folder".
    /// </summary>
    public class RepositoryContainer : RepositoryItem
    {
        public string Path { get; set; }
    }

    /// <summary>
    /// A top folder of the server.
    /// </summary>
    public class Repository : RepositoryContainer
    {
    }

    /// <summary>
    /// A file.
    /// </summary>
    public class RepositoryResource : RepositoryItem
    {
    }
}
