/*
 * Holds the title, author and abstract a new document starts with.
 */
using System;

namespace PD.Core.PDSettings.Models
{
    /// <summary>
    /// Values a new document starts with.
    /// </summary>
    public class DefaultDocumentSettings
    {
        public DefaultDocumentSettings()
        {
            DocumentTitle = "New document";
            // Read from the current user's name when the instance is created.
            AuthorName = Environment.UserName;
            DocumentAbstract = "";
        }

        public string DocumentTitle { get; set; }
        public string AuthorName { get; set; }
        public string DocumentAbstract { get; set; }
    }
}
