// Stand-in for the easyDITA server. The account's host name names the server, whose root is the folder
// <work folder>/servers/easydita/<host>: its top folders are the repositories; folders and files are
// listed, created and uploaded for real, and links are file:// URIs. Any login is accepted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PD.Core.PDSettings;

namespace PD.Outputs.Remote.EasyDita
{
    public class EasyDitaProvider : IEasyDitaProvider
    {
        private readonly EasyDitaCredentials _credentials;

        public EasyDitaProvider()
        {
        }

        private EasyDitaProvider(EasyDitaCredentials credentials)
        {
            _credentials = credentials;
        }

        public IEasyDitaProvider WithCredentials(EasyDitaCredentials credentials)
        {
            return new EasyDitaProvider(credentials);
        }

        public Task<IEnumerable<Repository>> GetRepositories()
        {
            return Task.Run(() => (IEnumerable<Repository>)Directory.GetDirectories(Root)
                .Select(d => Child(new Repository(), null, Path.GetFileName(d))).ToArray());
        }

        public Task<IEnumerable<RepositoryItem>> GetContent(RepositoryContainer container, CancellationToken? cancellationToken = null)
        {
            return Task.Run(() =>
            {
                var folder = Locate(container);
                var folders = Directory.GetDirectories(folder).Select(d => (RepositoryItem)Child(new RepositoryContainer(), container, Path.GetFileName(d)));
                var files = Directory.GetFiles(folder).Select(f => (RepositoryItem)Child(new RepositoryResource(), container, Path.GetFileName(f)));
                return (IEnumerable<RepositoryItem>)folders.Concat(files).ToArray();
            }, cancellationToken ?? CancellationToken.None);
        }

        public Task<RepositoryContainer> CreateFolder(RepositoryContainer parent, RepositoryContainer newFolder, CancellationToken? cancellationToken = null)
        {
            return Task.Run(() =>
            {
                Directory.CreateDirectory(Path.Combine(Locate(parent), newFolder.Name));
                return Child(newFolder, parent, newFolder.Name);
            }, cancellationToken ?? CancellationToken.None);
        }

        public Task<string> UploadFile(RepositoryContainer folder, string fileName, string localPath)
        {
            return Task.Run(() =>
            {
                var path = Path.Combine(Locate(folder), fileName);
                File.Copy(localPath, path, true);
                return new Uri(path).AbsoluteUri;
            });
        }

        /// <summary>
        /// The server's folder; a new server starts with one repository.
        /// </summary>
        private string Root
        {
            get
            {
                if (_credentials == null)
                    throw new InvalidOperationException("No easyDITA account is given.");

                Uri uri;
                var host = Uri.TryCreate(_credentials.HostName, UriKind.Absolute, out uri) ? uri.Host : _credentials.HostName;
                var root = Path.Combine(AppSettings.General.WorkFolder, "servers", "easydita", host);
                if (!Directory.Exists(root))
                    Directory.CreateDirectory(Path.Combine(root, "Documents"));

                return root;
            }
        }

        private string Locate(RepositoryContainer container)
        {
            var folder = Path.Combine(Root, container.Id.Replace('/', Path.DirectorySeparatorChar));
            if (!Directory.Exists(folder))
                throw new DirectoryNotFoundException(string.Format("The folder {0} doesn't exist on the easyDITA server.", container.Path));

            return folder;
        }

        private static T Child<T>(T item, RepositoryContainer parent, string name) where T : RepositoryItem
        {
            item.Id = parent == null ? name : parent.Id + "/" + name;
            item.Name = name;
            item.Parent = parent;
            var container = item as RepositoryContainer;
            if (container != null)
                container.Path = "/" + item.Id;

            return item;
        }
    }
}
