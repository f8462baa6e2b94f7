/*
 * Publishes a document to easyDITA on a worker thread. It builds a provider from the account's
 * credentials, creates an assets folder unless one was given, and uploads the slide images there.
 * It then fills the DITA template with links relative to the chosen folder and uploads the topic,
 * whose link becomes the primary link. JobStateMsg follows the steps, and the temp folder is
 * removed on success and on failure alike.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Bobasoft;
using PD.Common.Logging;
using PD.Core.PDSettings;
using PD.Outputs.Remote;
using PD.Outputs.Remote.EasyDita;

namespace PD.Outputs.Job
{
    /// <summary>
    /// Publishes a document to easyDITA: the slides' images go to the assets folder, and the document,
    /// written through the DITA template, becomes a topic in the chosen folder.
    /// </summary>
    public class EasyDitaJob
    {
        private readonly EasyDitaJobOptions _options;

        public EasyDitaJob(EasyDitaJobOptions options)
        {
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
                    JobStateMsg = "Connecting to easyDITA.";
                    var account = _options.Account;
                    var provider = IoC.Resolve<IEasyDitaProvider>().WithCredentials(new EasyDitaCredentials(account.Login, account.Password, account.HostName));
                    Directory.CreateDirectory(folder);

                    var assets = _options.AssetsContainer;
                    if (assets == null)
                    {
                        JobStateMsg = "Creating the assets folder.";
                        // The new folder is named after the topic file, so Intro.dita gives
                        // Intro_assets, passed through EasyDitaHelper.ToValidName.
                        var name = EasyDitaHelper.ToValidName(Path.GetFileNameWithoutExtension(_options.FileName) + "_assets");
                        assets = await provider.CreateFolder(_options.Container, new RepositoryContainer { Name = name });
                    }

                    JobStateMsg = "Uploading the images.";
                    var images = JobImages.Write(_options.Document, folder, _options.OutputOptions);
                    foreach (var image in images.Values)
                    {
                        // Images are uploaded under the names JobImages gave them, the same names
                        // the topic's links use.
                        await provider.UploadFile(assets, image, Path.Combine(folder, image));
                    }

                    JobStateMsg = "Uploading the topic.";
                    // Links are made relative to the topic's folder and use forward slashes: a
                    // container of /docs/guide with assets in /docs/guide/Intro_assets gives
                    // Intro_assets/, and an assets folder equal to the container gives bare file
                    // names.
                    var assetsPath = Path.GetRelativePath(_options.Container.Path, assets.Path).Replace('\\', '/');
                    var assetsLink = assetsPath == "." ? string.Empty : assetsPath + "/";
                    var topic = TemplateWriter.Write(_options.Document, File.ReadAllText(_options.Template.Path),
                                                     s => images.ContainsKey(s) ? assetsLink + images[s] : null);
                    var topicPath = Path.Combine(folder, _options.FileName);
                    File.WriteAllText(topicPath, topic);
                    // The topic goes into the chosen container, not into the assets folder.
                    var link = await provider.UploadFile(_options.Container, _options.FileName, topicPath);

                    JobStateMsg = "Published.";
                    return new RemotePackage { PrimaryLink = link };
                }
                catch (Exception e)
                {
                    SystemLog.Instance.Error(e);
                    JobStateMsg = "Publishing to easyDITA failed: " + e.Message;
                    // Rethrown after logging, so the awaiting caller sees the failure.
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
