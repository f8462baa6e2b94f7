using System.Collections.Generic;

namespace PD.Outputs.Remote.Confluence
{
    public enum ConfluenceResourceType
    {
        Space,
        Page
    }

    /// <summary>
    /// A Confluence space or page; Children holds the pages under it, UserPath its place for display.
    /// </summary>
    public abstract class ConfluenceItem
    {
        protected ConfluenceItem()
        {
            Children = new List<ConfluenceItem>();
        }

        public string Id { get; set; }

        public string Title { get; set; }

        public string UserPath { get; set; }

        public List<ConfluenceItem> Children { get; private set; }

        public ConfluenceItem Parent { get; set; }

        /// <summary>
        /// The items from the space down to this one, root first.
        /// </summary>
        public ConfluenceItem[] GetPathStack()
        {
            var stack = new List<ConfluenceItem>();
            for (var item = this; item != null; item = item.Parent)
            {
                stack.Insert(0, item);
            }

            return stack.ToArray();
        }
    }

    public class ConfluenceSpace : ConfluenceItem
    {
    }

    public class ConfluencePage : ConfluenceItem
    {
    }
}
