// Stand-in for the Confluence server. The account's host name names the server, whose root is the
// folder <work folder>/servers/confluence/<host>: its top folders are the spaces, and a page is a folder
// holding the page's content and attachments, its child pages as subfolders; links are file:// URIs.
// Any login is accepted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PD.Core.PDSettings;

namespace PD.Outputs.Remote.Confluence
{
    public class ConfluenceProvider : IConfluenceProvider
    {
        private readonly string _hostName;

        public ConfluenceProvider(string login, string password, string hostName)
        {
            _hostName = hostName;
        }

        public Task<IEnumerable<ConfluenceSpace>> GetSpaces()
        {
            return Task.Run(() => (IEnumerable<ConfluenceSpace>)Directory.GetDirectories(Root)
                .Select(d => Child(new ConfluenceSpace(), null, Path.GetFileName(d))).ToArray());
        }

        public Task<ConfluencePage[]> GetPages(ConfluenceSpace space)
        {
            return Task.Run(() =>
            {
                LoadPages(space, Locate(space));
                return space.Children.OfType<ConfluencePage>().ToArray();
            });
        }

        public Task<ConfluencePage> CreatePage(ConfluencePage parent, string title)
        {
            return Task.Run(() => Create(parent, title));
        }

        public Task<ConfluencePage> CreatePage(ConfluenceSpace space, string title)
        {
            return Task.Run(() => Create(space, title));
        }

        public Task<string> UploadFile(ConfluencePage page, string fileName, string localPath)
        {
            return Task.Run(() =>
            {
                var path = Path.Combine(Locate(page), fileName);
                File.Copy(localPath, path, true);
                return new Uri(path).AbsoluteUri;
            });
        }

        /// <summary>
        /// The server's folder; a new server starts with one space.
        /// </summary>
        private string Root
        {
            get
            {
                Uri uri;
                var host = Uri.TryCreate(_hostName, UriKind.Absolute, out uri) ? uri.Host : _hostName;
                var root = Path.Combine(AppSettings.General.WorkFolder, "servers", "confluence", host);
                if (!Directory.Exists(root))
                    Directory.CreateDirectory(Path.Combine(root, "Documentation"));

                return root;
            }
        }

        private ConfluencePage Create(ConfluenceItem parent, string title)
        {
            var name = string.Concat(title.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            Directory.CreateDirectory(Path.Combine(Locate(parent), name));
            var page = Child(new ConfluencePage { Title = title }, parent, name);
            // A taken title reuses its folder and replaces that child here, while Confluence
            // refuses a title already used in the space.
            parent.Children.RemoveAll(c => c.Id == page.Id);
            parent.Children.Add(page);
            return page;
        }

        private static void LoadPages(ConfluenceItem parent, string folder)
        {
            parent.Children.Clear();
            foreach (var directory in Directory.GetDirectories(folder))
            {
                // Titles read back are folder names, so they keep the '_' that Create put in place
                // of invalid characters, while Confluence returns titles as stored.
                var page = Child(new ConfluencePage(), parent, Path.GetFileName(directory));
                parent.Children.Add(page);
                LoadPages(page, directory);
            }
        }

        private string Locate(ConfluenceItem item)
        {
            var folder = Path.Combine(Root, item.Id.Replace('/', Path.DirectorySeparatorChar));
            if (!Directory.Exists(folder))
                throw new DirectoryNotFoundException(string.Format("{0} doesn't exist on the Confluence server.", item.UserPath));

            return folder;
        }

        private static T Child<T>(T item, ConfluenceItem parent, string name) where T : ConfluenceItem
        {
            // Ids here are slash-joined folder paths such as Documentation/Setup, while Confluence
            // gives pages numeric ids.
            item.Id = parent == null ? name : parent.Id + "/" + name;
            item.Title = item.Title ?? name;
            item.UserPath = "/" + item.Id;
            item.Parent = parent;
            return item;
        }
    }
}
