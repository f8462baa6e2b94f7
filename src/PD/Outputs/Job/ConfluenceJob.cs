/*
 * Publishes a document to Confluence on a worker thread, in a fixed order. It creates the page,
 * prepares and attaches the slide images, then fills the template and attaches the result, whose
 * link becomes the package's primary link. JobStateMsg names the current step, and a unique temp
 * folder holds the files until the finally block removes it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using PD.Common.Logging;
using PD.Core.PDSettings;
using PD.Outputs.Remote;
using PD.Outputs.Remote.Confluence;

namespace PD.Outputs.Job
{
    /// <summary>
    /// Publishes a document to Confluence: a new page under the chosen one, with the slides' images
    /// attached and its content written through the Confluence template.
    /// </summary>
    public class ConfluenceJob
    {
        private readonly IConfluenceProviderFactory _factory;
        private readonly ConfluenceJobOptions _options;

        public ConfluenceJob(IConfluenceProviderFactory factory, ConfluenceJobOptions options)
        {
            _factory = factory;
            _options = options;
        }

        /// <summary>
        /// The job's state; after a failure, what went wrong.
        /// </summary>
        public string JobStateMsg { get; private set; }

        public Task<RemotePackage> StartAsync()
        {
            return Task.Run(async () =>
            {
                var folder = Path.Combine(AppSettings.General.TempFolder, Guid.NewGuid().ToString("N"));
                try
                {
                    JobStateMsg = "Creating the page.";
                    var provider = _factory.GetProvider(_options.Account);
                    var page = await provider.CreatePage(_options.Parent, Path.GetFileNameWithoutExtension(_options.FileName));
                    // The folder is created only after the page exists, so a failed page creation
                    // leaves nothing on disk to delete.
                    Directory.CreateDirectory(folder);

                    JobStateMsg = "Attaching the images.";
                    var images = JobImages.Write(_options.Document, folder, _options.OutputOptions);
                    foreach (var image in images.Values)
                    {
                        // Each image is attached under the file name JobImages gave it, which is
                        // the same name the template's links use.
                        await provider.UploadFile(page, image, Path.Combine(folder, image));
                    }

                    JobStateMsg = "Writing the page.";
                    var content = TemplateWriter.Write(_options.Document, File.ReadAllText(_options.Template.Path),
                                                       s => images.ContainsKey(s) ? images[s] : null);
                    var contentPath = Path.Combine(folder, _options.FileName);
                    File.WriteAllText(contentPath, content);
                    var link = await provider.UploadFile(page, _options.FileName, contentPath);

                    JobStateMsg = "Published.";
                    return new RemotePackage { PrimaryLink = link };
                }
                catch (Exception e)
                {
                    SystemLog.Instance.Error(e);
                    JobStateMsg = "Publishing to Confluence failed: " + e.Message;
                    // The exception is logged and rethrown after the message is set, so the
                    // awaiting caller still sees the failure while JobStateMsg describes it.
                    throw;
                }
                finally
                {
                    if (Directory.Exists(folder))
                        Directory.Delete(folder, true);
                }
            });
        }
    }
}
