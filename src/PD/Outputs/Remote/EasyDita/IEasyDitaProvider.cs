using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PD.Outputs.Remote.EasyDita
{
    /// <summary>
    /// Talks to an easyDITA server: lists its repositories and folders, creates folders and uploads files.
    /// </summary>
    public interface IEasyDitaProvider
    {
        IEasyDitaProvider WithCredentials(EasyDitaCredentials credentials);

        Task<IEnumerable<Repository>> GetRepositories();

        Task<IEnumerable<RepositoryItem>> GetContent(RepositoryContainer container, CancellationToken? cancellationToken = null);

        Task<RepositoryContainer> CreateFolder(RepositoryContainer parent, RepositoryContainer newFolder, CancellationToken? cancellationToken = null);

        /// <summary>
        /// Uploads a local file into the folder, replacing a file of the same name; returns its link.
        /// </summary>
        Task<string> UploadFile(RepositoryContainer folder, string fileName, string localPath);
    }
}
