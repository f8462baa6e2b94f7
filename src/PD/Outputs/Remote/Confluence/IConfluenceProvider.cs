using System.Collections.Generic;
using System.Threading.Tasks;
using PD.Core.PDSettings.Accounts;

namespace PD.Outputs.Remote.Confluence
{
    /// <summary>
    /// Talks to a Confluence server: lists spaces and pages, creates pages and stores files on a page.
    /// </summary>
    public interface IConfluenceProvider
    {
        Task<IEnumerable<ConfluenceSpace>> GetSpaces();

        /// <summary>
        /// The space's top pages, each with its page tree in Children; the space's Children are set too.
        /// </summary>
        Task<ConfluencePage[]> GetPages(ConfluenceSpace space);

        /// <summary>
        /// Creates a page under the parent and adds it to the parent's Children.
        /// </summary>
        Task<ConfluencePage> CreatePage(ConfluencePage parent, string title);

        Task<ConfluencePage> CreatePage(ConfluenceSpace space, string title);

        /// <summary>
        /// Stores a local file on the page (its content or an attachment), replacing one of the same
        /// name; returns its link.
        /// </summary>
        Task<string> UploadFile(ConfluencePage page, string fileName, string localPath);
    }

    public interface IConfluenceProviderFactory
    {
        IConfluenceProvider GetProvider(ConfluenceAccount account);
    }

    /// <summary>
    /// Returns the provider for an account's server.
    /// </summary>
    public class DefaultConfluenceProviderFactory : IConfluenceProviderFactory
    {
        public IConfluenceProvider GetProvider(ConfluenceAccount account)
        {
            return new ConfluenceProvider(account.Login, account.Password, account.HostName);
        }
    }
}
