/*
 * Runs the easyDITA and Confluence publishing jobs end to end against servers reached under a
 * per-test host name, then checks the files they wrote. Dispose deletes only this instance's host
 * folders. Setup rebuilds the IoC container and reloads the export manager to get its templates.
 * NewDocument writes small image files for three slides in two sections. Links gives each slide's
 * expected image name, which the tests pass to TemplateWriter to build the expected output. The
 * last tests cover a Confluence dialog node's expand behaviour and EasyDitaHelper.ToValidName.
 */
using System;
using System.IO;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Bobasoft;
using PD.Core.Models;
using PD.Core.PDSettings;
using PD.Core.PDSettings.Accounts;
using PD.Outputs;
using PD.Outputs.Job;
using PD.Outputs.Remote.Confluence;
using PD.Outputs.Remote.EasyDita;
using ProcessDocumentor.Metro.Dialogs.Confluence;
using Xunit;

namespace StepsToReproduce.Tests
{
    /// <summary>
    /// Publishing to easyDITA and Confluence through the stand-in servers, as the Share page does it.
    /// </summary>
    public class PublishTests : IDisposable
    {
        /// <summary>
        /// xUnit makes one instance per test, so each test gets its own host and its server data
        /// lands in its own folder.
        /// </summary>
        private readonly string _host = "https://t" + Guid.NewGuid().ToString("N").Substring(0, 12) + ".example.com";

        public void Dispose()
        {
            foreach (var server in new[] { "easydita", "confluence" })
            {
                // Server data sits under servers/<name>/<host> in the work folder; only this
                // instance's host folder is removed.
                var root = Path.Combine(AppSettings.General.WorkFolder, "servers", server, new Uri(_host).Host);
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        private static IExportManager Setup()
        {
            AppSettings.General.SetupWorkFloders();
            IoC.Initialize(new DependencyResolver());
            IoC.Register<IEasyDitaProvider, EasyDitaProvider>();
            IoC.Register<IExportManager, DefaultExportManager>();
            var exportManager = IoC.Resolve<IExportManager>();
            // Wait blocks until loading ends, so DitaTemplates and ConfluenceTemplates are filled
            // when the tests read them.
            exportManager.ReloadAsync().Wait();
            return exportManager;
        }

        private static Document NewDocument()
        {
            Directory.CreateDirectory(AppSettings.General.TempFolder);
            // Each slide gets its own image file under a random name, so no two slides share a
            // path.
            Func<string, Slide> slide = title =>
            {
                var image = Path.Combine(AppSettings.General.TempFolder, Guid.NewGuid().ToString("N") + ".png");
                File.WriteAllBytes(image, new byte[] { 137, 80, 78, 71 });
                return new Slide { Title = title, Description = title + " text", Image = new SlideImage { Path = image } };
            };

            return new Document
            {
                Name = "Report",
                Options = new DocumentOptions { Title = "Report", AuthorName = "Ann", Description = "Steps" },
                Sections = new[]
                {
                    new Section { Title = "First", Slides = new[] { slide("One"), slide("Two") } },
                    new Section { Title = "Second", Slides = new[] { slide("Three") } }
                }
            };
        }

        /// <summary>
        /// Slides are numbered across sections from 1: One gives slide1.png, Two slide2.png and
        /// Three, in the second section, slide3.png; a slide not in this document gets index -1 and
        /// so slide0.png.
        /// </summary>
        private static Func<Slide, string> Links(Document document, string prefix)
        {
            var slides = document.Sections.SelectMany(s => s.Slides).ToList();
            return s => prefix + "slide" + (slides.IndexOf(s) + 1) + ".png";
        }

        [Fact]
        public void EasyDitaJob_WritesTopicThroughTemplate_WithImagesInGeneratedAssetsFolder()
        {
            var template = Setup().DitaTemplates.First();
            var account = new EasyDitaAccount { Login = "ann", Password = "secret", HostName = _host };
            var provider = IoC.Resolve<IEasyDitaProvider>().WithCredentials(new EasyDitaCredentials("ann", "secret", _host));
            // The server is expected to offer exactly one repository for this account; Single
            // fails otherwise.
            var repository = provider.GetRepositories().Result.Single();
            var document = NewDocument();

            var job = new EasyDitaJob(new EasyDitaJobOptions(document, account, template, repository, "Report.dita") { OutputOptions = new OutputDocumentOptions() });
            // PrimaryLink is parsed as a URI and its local path is read as the written topic file.
            var topic = new Uri(job.StartAsync().Result.PrimaryLink).LocalPath;

            // The expected topic is the template filled with image links into Report_assets/
            // beside the topic.
            var expected = TemplateWriter.Write(document, File.ReadAllText(template.Path), Links(document, "Report_assets/"));
            Assert.Equal(expected, File.ReadAllText(topic));
            // GetFiles returns names in no set order, so they are sorted before comparing.
            Assert.Equal(new[] { "slide1.png", "slide2.png", "slide3.png" },
                         Directory.GetFiles(Path.Combine(Path.GetDirectoryName(topic), "Report_assets")).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void ConfluenceJob_WritesPageThroughTemplate_UnderChosenPage_WithImagesAttached()
        {
            var template = Setup().ConfluenceTemplates.First();
            var account = new ConfluenceAccount { Login = "ann", Password = "secret", HostName = _host };
            var factory = new DefaultConfluenceProviderFactory();
            var provider = factory.GetProvider(account);
            // A Home page is created in the single space so the job has a parent to publish under.
            var parent = provider.CreatePage(provider.GetSpaces().Result.Single(), "Home").Result;
            var document = NewDocument();

            var job = new ConfluenceJob(factory, new ConfluenceJobOptions(document, account, template, "Report.xml", parent) { OutputOptions = new OutputDocumentOptions() });
            var content = new Uri(job.StartAsync().Result.PrimaryLink).LocalPath;

            // Confluence image links are bare file names, empty prefix, since the images sit
            // beside the page.
            Assert.Equal(TemplateWriter.Write(document, File.ReadAllText(template.Path), Links(document, "")), File.ReadAllText(content));
            // The content file must sit in a Report folder inside the Home folder, showing the
            // page went under the chosen parent.
            Assert.Equal(new[] { "Report", "Home" }, new[] { Path.GetFileName(Path.GetDirectoryName(content)), Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(content))) });
            // The last image is checked as a sign the attachments were written beside the page.
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(content), "slide3.png")));
        }

        [Fact]
        public void EasyDitaJob_ToMissingFolder_FailsWithItsMessage()
        {
            var template = Setup().DitaTemplates.First();
            var account = new EasyDitaAccount { Login = "ann", Password = "secret", HostName = _host };
            // This folder is never created on the server.
            var missing = new RepositoryContainer { Id = "Documents/gone", Name = "gone", Path = "/Documents/gone" };

            var job = new EasyDitaJob(new EasyDitaJobOptions(NewDocument(), account, template, missing, "Report.dita"));

            // The task faults, so Wait wraps the error in an AggregateException; the job still
            // records its own message in JobStateMsg.
            Assert.Throws<AggregateException>(() => job.StartAsync().Wait());
            Assert.StartsWith("Publishing to easyDITA failed: ", job.JobStateMsg);
            Assert.Contains("/Documents/gone", job.JobStateMsg);
        }

        [Fact]
        public void ConfluenceJob_UnderMissingPage_FailsWithItsMessage()
        {
            var template = Setup().ConfluenceTemplates.First();
            var account = new ConfluenceAccount { Login = "ann", Password = "secret", HostName = _host };
            // This page is never created on the server.
            var missing = new ConfluencePage { Id = "Documentation/Gone", Title = "Gone", UserPath = "/Documentation/Gone" };

            var job = new ConfluenceJob(new DefaultConfluenceProviderFactory(), new ConfluenceJobOptions(NewDocument(), account, template, "Report.xml", missing));

            Assert.Throws<AggregateException>(() => job.StartAsync().Wait());
            // The whole message is compared, so any change in its wording breaks this test.
            Assert.Equal("Publishing to Confluence failed: /Documentation/Gone doesn't exist on the Confluence server.", job.JobStateMsg);
        }

        [Fact]
        public void ConfluenceBrowse_PageExpandedAgainWhileLoading_ListsItsPagesOnce()
        {
            // Home already has one child, so after loading the node should list it exactly once.
            var home = new ConfluencePage { Id = "Home", Title = "Home" };
            home.Children.Add(new ConfluencePage { Id = "Home/Report", Title = "Report" });
            var dialogThread = new QueuedContext();
            var previous = SynchronizationContext.Current;
            // Continuations posted during loading go to this queue instead of running at once, so
            // two loads can be in flight together.
            SynchronizationContext.SetSynchronizationContext(dialogThread);
            try
            {
                var node = new SpaceResourceViewModel(null, home, null, true);
                // Expanding, collapsing and expanding again before any continuation runs is the
                // case where a second load could start.
                node.IsExpanded = true;
                node.IsExpanded = false;
                node.IsExpanded = true;

                // The load queues its continuation; a second load would queue its own.
                SpinWait.SpinUntil(() => dialogThread.Work.Count > 0, 10000);
                // The first wait allows up to 10 seconds for the load; this one gives a second
                // load 500 ms to show up, and SpinUntil just returns if none does.
                SpinWait.SpinUntil(() => dialogThread.Work.Count > 1, 500);
                Action work;
                // Runs queued work on the test thread until the queue is empty, including work
                // queued while running.
                while (dialogThread.Work.TryDequeue(out work))
                    work();

                // Single fails if the child was added twice.
                Assert.Equal("Home/Report", Assert.Single(node.Children).Id);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>
        /// Holds what is posted to it until the test runs it, as a dialog's UI thread would.
        /// </summary>
        private class QueuedContext : SynchronizationContext
        {
            /// <summary>
            /// A concurrent queue, because posts can arrive from worker threads while the test
            /// reads Count.
            /// </summary>
            public readonly ConcurrentQueue<Action> Work = new ConcurrentQueue<Action>();

            public override void Post(SendOrPostCallback d, object state)
            {
                // The callback and its state are captured together and run only when the test
                // dequeues them.
                Work.Enqueue(() => d(state));
            }
        }

        [Fact]
        public void ToValidName_KeepsLettersDigitsUnderscoresDashes_AndEndsWithExtension()
        {
            // A space becomes an underscore, brackets are dropped, and an existing extension in
            // any case is replaced, so "My report-(v2).DITA" gives My_report-v2.dita; with no
            // extension argument the dot and ! in "a.b c!" are simply dropped.
            Assert.Equal("My_report-v2.dita", EasyDitaHelper.ToValidName("My report-(v2).DITA", ".dita"));
            Assert.Equal("Steps_1.dita", EasyDitaHelper.ToValidName("Steps 1", ".dita"));
            Assert.Equal("ab_c", EasyDitaHelper.ToValidName("a.b c!"));
        }
    }
}
