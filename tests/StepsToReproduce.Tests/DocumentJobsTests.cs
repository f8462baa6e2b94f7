/*
 * Each test opens a small document with Open and publishes one document job's message under its
 * key. It reads the result back as a Layout string of title@section pairs, and Check then undoes
 * and redoes through the shared IUndoManager and compares again. xUnit builds a new instance for
 * each test, so the constructor re-initialises IoC, loads settings, switches off KeepLastImages
 * and starts DocumentMessageListener before anything is published. In the draw, move, image and
 * drag tests the test changes the model itself, as the view does, beside publishing the message.
 * The storage, mapper and close tests work on files and models directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bobasoft;
using PD.Controls;
using PD.Core.Messaging;
using PD.Core.Models;
using PD.Core.PDSettings;
using PD.Core.StorageProvider;
using PD.Core.UndoManager;
using ProcessDocumentor.Metro;
using ProcessDocumentor.Metro.Controls;
using ProcessDocumentor.Metro.Models;
using Xunit;
using static ProcessDocumentor.Metro.Messages.Document;
using Drawing = PD.Core.Messages.Document;

namespace StepsToReproduce.Tests
{
    /// <summary>
    /// The document jobs through DocumentMessageListener as App starts it; Global is shared, so
    /// these run in one collection.
    /// </summary>
    [Collection("Global")]
    public class DocumentJobsTests
    {
        private readonly IMessenger _messenger;
        private readonly IUndoManager _undo;
        /// <summary>
        /// Holds each DoSelectSlideMessage's slide ids in arrival order; tests read the last entry
        /// to see what a job selected.
        /// </summary>
        private readonly List<int[]> _selected = new List<int[]>();

        public DocumentJobsTests()
        {
            IoC.Initialize(new DependencyResolver());
            IoC.Register<Bobasoft.Serialization.IConverter, CryptoBinaryConverter>(Lifetime.Transient, "cryptobinary");
            IoC.Register<IMessenger, Messenger>();
            IoC.Register<IUndoManager, DefaultUndoManager>();
            IoC.Register<IStorageProvider, FileSystemStorageProvider>(Lifetime.Singleton, "fileSystem");
            IoC.Register<ISettingsManager, ProcessDocumentor.Metro.Services.SettingsManager>();
            IoC.Resolve<ISettingsManager>().Load();
            // Off by default, so adding slides trims nothing; only the two KeepLastTrim tests turn
            // it on, and their change takes effect because Get hands back the same General object
            // the jobs read.
            IoC.Resolve<ISettingsManager>().Get<AppSettings.General>().KeepLastImages = false;
            // Resolved after every registration above and started before any publish, since the
            // tests rely on it to carry out each job.
            IoC.Resolve<DocumentMessageListener>().Start();
            _messenger = IoC.Resolve<IMessenger>();
            _undo = IoC.Resolve<IUndoManager>();
            _messenger.Subscribe<Messages.UI.DoSelectSlideMessage>(this, "msg.ui.doselectslide", m => _selected.Add(m.Slides));
        }

        /// <summary>
        /// Opens a document as DoOpen's Existing mode does; "Title:A,B" is a section, ":A" the
        /// untitled one, "Title:" a section without slides.
        /// </summary>
        private static DocumentModel Open(params string[] sections)
        {
            // Split(':') gives the title and the slide list. ":A,B" yields an untitled default
            // section with slides A and B, whose images are A.png and B.png. "S1:" yields S1 with
            // no slides, because empty entries are dropped. A string without ':' would make p[1]
            // throw IndexOutOfRangeException.
            var doc = new Document
            {
                Name = "doc",
                Options = new DocumentOptions(),
                Sections = sections.Select(s => s.Split(':')).Select(p => new Section
                {
                    Title = p[0].Length == 0 ? null : p[0],
                    IsDefault = p[0].Length == 0,
                    Slides = p[1].Split(',', StringSplitOptions.RemoveEmptyEntries)
                        .Select(t => new Slide { Title = t, Image = new SlideImage { Path = t + ".png" } }).ToArray()
                }).ToArray()
            };
            // Map turns the stored Document into the DocumentModel the jobs work on. Tracking is
            // enabled only after mapping, and the first slide becomes the selection (null when
            // there is none).
            Global.CurrentDocument = doc.Map();
            Global.CurrentDocument.EnableChangeTracking();
            Global.SelectedSlide = Global.CurrentDocument.Slides.FirstOrDefault();
            return Global.CurrentDocument;
        }

        private static string Layout()
        {
            // Each slide becomes title@section title, and a SlideEmptyModel placeholder shows as
            // "_". Both an untitled section and no section leave nothing after "@", so Open("S1:",
            // "S2:A") reads "_@S1,A@S2" and an untitled slide in S2 reads "@S2".
            return string.Join(",", Global.CurrentDocument.Slides.Select(s =>
                (s is SlideEmptyModel ? "_" : s.Title) + "@" + (s.Section == null ? "" : s.Section.Title)));
        }

        private static SlideModel Find(string title)
        {
            // First throws when no slide has that title; when several share it, as after a
            // duplication, the earliest one is returned.
            return Global.CurrentDocument.Slides.First(s => s.Title == title);
        }

        private static int SectionId(string title)
        {
            // Finds the section through its slides. This also works for an empty section, which
            // holds a placeholder, as "_@S3" in the MoveSection test shows; an unknown title
            // throws.
            return Global.CurrentDocument.Slides.First(s => s.Section != null && s.Section.Title == title).Section.Id;
        }

        /// <summary>
        /// Publishes the job's message, checks the result, then that undo and redo give back the
        /// exact lists.
        /// </summary>
        private void Check<T>(string key, T message, string after)
        {
            // Undo must give back exactly "before" and redo exactly "after", so each job has to
            // record its whole change as one undo step.
            var before = Layout();
            _messenger.Publish(key, message);
            Assert.Equal(after, Layout());
            _undo.Undo();
            Assert.Equal(before, Layout());
            _undo.Redo();
            Assert.Equal(after, Layout());
        }

        [Fact]
        public void AddSlides_AtIndexAndAtEnd_UndoRedo()
        {
            Open(":A,B");
            var x = new SlideModel { Title = "X" };
            var y = new SlideModel { Title = "Y" };
            // Index 1 inserts X between A and B, and the null index appends Y, giving A,X,B,Y. The
            // selection then holds both new ids in that order.
            Check("msg.document.doaddslide",
                new DoAddSlideMessage(new[] { Tuple.Create((int?)1, x), Tuple.Create((int?)null, y) }), "A@,X@,B@,Y@");
            Assert.Equal(new[] { x.Id, y.Id }, _selected.Last());
        }

        [Fact]
        public void AddSlide_KeepLastTrim_IsItsOwnUndoStep()
        {
            var general = IoC.Resolve<ISettingsManager>().Get<AppSettings.General>();
            general.KeepLastImages = true;
            general.NumberOfImagesToKeep = 2;
            Open(":A,B");
            // With two images kept, adding X to A,B leaves B,X. The trim is its own step: the
            // first undo brings A back, the second removes X, and two redos repeat both.
            _messenger.Publish("msg.document.doaddslide", new DoAddSlideMessage(new[] { Tuple.Create((int?)null, new SlideModel { Title = "X" }) }));
            Assert.Equal("B@,X@", Layout());
            _undo.Undo();
            Assert.Equal("A@,B@,X@", Layout());
            _undo.Undo();
            Assert.Equal("A@,B@", Layout());
            _undo.Redo();
            _undo.Redo();
            Assert.Equal("B@,X@", Layout());
        }

        [Fact]
        public void AddSlide_KeepLastTrim_SkipsAnEmptySectionsPlaceholder()
        {
            var general = IoC.Resolve<ISettingsManager>().Get<AppSettings.General>();
            general.KeepLastImages = true;
            general.NumberOfImagesToKeep = 2;
            Open("S1:", "S2:A,B");
            var x = new SlideModel { Title = "X", Section = Find("A").Section };
            // X is appended to S2. The trim drops only A, the oldest image, and passes over S1's
            // placeholder, which stays first.
            _messenger.Publish("msg.document.doaddslide", new DoAddSlideMessage(new[] { Tuple.Create((int?)null, x) }));
            Assert.Equal("_@S1,B@S2,X@S2", Layout());
            _undo.Undo();
            Assert.Equal("_@S1,A@S2,B@S2,X@S2", Layout());
        }

        [Fact]
        public void RemoveSlides_SelectsTheSlideLeftEvenWithIdZero()
        {
            // Clearing the "slides" id queue before Open makes the ids start again, so A gets id
            // 0, as the next assert checks. After B and C are removed, the selection must hold A's
            // id 0.
            ProcessDocumentor.Metro.Helpers.ModelIdGenerator.RemoveQueue("slides");
            Open(":A,B,C");
            Assert.Equal(0, Find("A").Id);
            _messenger.Publish("msg.document.doremoveslide", new DoRemoveSlideMessage(new[] { Find("B").Id, Find("C").Id }, true));
            Assert.Equal("A@", Layout());
            Assert.Equal(new[] { 0 }, _selected.Last());
        }

        [Fact]
        public void DuplicateSlide_IntoSection_UndoRedo()
        {
            // The unsectioned slide puts a null section before the target one.
            Open(":X", "S1:A,B", "S2:C");
            Find("A").Image.Path = Path.GetTempFileName();
            // The slides are X, A, B, C, so index 4 is the end. The copy of A lands last, in S2,
            // after C, and keeps the title A.
            Check("msg.document.doduplicateslide",
                new DoDuplicateSlideMessage(4, new[] { Find("A").Id }, SectionId("S2")), "X@,A@S1,B@S1,C@S2,A@S2");
        }

        [Fact]
        public void AddSection_AtIndex_SplitsAndAutoTitlesTheRest()
        {
            Open(":A,B,C");
            // Index 1 moves B and C into "New". A stays in a section that gets an automatic title,
            // which the test reads back rather than spelling out, and undo restores the single
            // untitled section.
            _messenger.Publish("msg.document.doaddsection", new DoAddSectionMessage(1, "New", false));
            var auto = Find("A").Section.Title;
            Assert.Equal("A@" + auto + ",B@New,C@New", Layout());
            _undo.Undo();
            Assert.Equal("A@,B@,C@", Layout());
            _undo.Redo();
            Assert.Equal("A@" + auto + ",B@New,C@New", Layout());

            // Splitting off a section's first slide leaves that section its placeholder; undo
            // merges the slide back and drops the placeholder again.
            Open("S1:A", "S2:B");
            Check("msg.document.doaddsection", new DoAddSectionMessage(1, "New", false), "A@S1,_@S2,B@New");
        }

        [Fact]
        public void AddSection_AroundSlides_AndRename_UndoRedo()
        {
            Open(":A,B,C");
            // Only B is wrapped in the new section Sel, so A and C keep no section title. The
            // rename message carries the old title "Sel" beside the new one, "T".
            Check("msg.document.doaddsection", new DoAddSectionMessage("Sel", new[] { Find("B").Id }), "A@,B@Sel,C@");
            Check("msg.document.dorenamesection", new DoRenameSectionMessage(SectionId("Sel"), "Sel", "T"), "A@,B@T,C@");
        }

        [Fact]
        public void RemoveSection_KeepingSlides_WithSlides_All()
        {
            Open("S1:A", "S2:B,C");
            // Removing S2 but keeping its slides moves B and C into S1, the section before it.
            Check("msg.document.doremovesection", new DoRemoveSectionMessage(new[] { SectionId("S2") }), "A@S1,B@S1,C@S1");

            Open("S1:A", "S2:B,C");
            // With WithSlides set, B and C go away together with S2.
            Check("msg.document.doremovesection", new DoRemoveSectionMessage(new[] { SectionId("S2") }) { WithSlides = true }, "A@S1");

            Open("S1:A", "S2:B", "S3:");
            // A null id list removes every section. The slides keep their order without section
            // titles, and S3, which held only a placeholder, leaves nothing behind.
            Check("msg.document.doremovesection", new DoRemoveSectionMessage(null), "A@,B@");

            // Unsectioned slides stay as they are.
            Open(":X", "S1:A");
            Check("msg.document.doremovesection", new DoRemoveSectionMessage(new[] { SectionId("S1") }) { WithSlides = true }, "X@");
            Open(":X", "S1:A");
            Check("msg.document.doremovesection", new DoRemoveSectionMessage(null), "X@,A@");
        }

        [Fact]
        public void RemoveSection_HoldingOnlyItsPlaceholder_UndoBringsBackThePlaceholder()
        {
            Open("S1:A", "S2:", "S3:C");
            // S2 holds only its placeholder, so removing it drops that slide too. Check's undo
            // must bring S2 and its "_" back between A and C.
            Check("msg.document.doremovesection", new DoRemoveSectionMessage(new[] { SectionId("S2") }), "A@S1,C@S3");
        }

        [Fact]
        public void MoveSection_UpAndDown_UndoRedo()
        {
            Open("S1:A", "S2:B,C", "S3:");
            // Moving S2 up puts both its slides ahead of S1 while S3's placeholder stays last.
            // Moving it down instead puts it after S3, placeholder included.
            Check("msg.document.dosectionmoveup", new DoSectionMoveUpMessage(SectionId("S2")), "B@S2,C@S2,A@S1,_@S3");
            Open("S1:A", "S2:B,C", "S3:");
            Check("msg.document.dosectionmovedown", new DoSectionMoveDownMessage(SectionId("S2")), "A@S1,_@S3,B@S2,C@S2");

            // The first section can't go up: nothing changes and nothing is recorded.
            Open("S1:A", "S2:B");
            // Reset empties the undo history, so a false CanUndo afterwards shows that the refused
            // move recorded nothing.
            _undo.Reset();
            _messenger.Publish("msg.document.dosectionmoveup", new DoSectionMoveUpMessage(SectionId("S1")));
            Assert.Equal("A@S1,B@S2", Layout());
            Assert.False(_undo.CanUndo);
        }

        [Fact]
        public void ImportImages_IntoSection_UndoRedo()
        {
            Open("S1:A", "S2:");
            // Slides[1] is S2's placeholder, the only slide in S2; its Section is where the images
            // are imported.
            var section = Global.CurrentDocument.Slides[1].Section;
            // Both images land at index 1 in S2 as untitled slides shown as "@S2", and the
            // placeholder no longer shows. The next assert checks their paths in order.
            Check("msg.document.doimportimages",
                new DoImportImagesMessage { Section = section, Index = 1, Images = new[] { "1.png", "2.png" } }, "A@S1,@S2,@S2");
            Assert.Equal(new[] { "1.png", "2.png" }, Global.CurrentDocument.Slides.Skip(1).Select(s => s.Image.Path));
        }

        [Fact]
        public void ChangeAndDeleteImage_UndoRedo()
        {
            Open(":A");
            var slide = Find("A");
            slide.Drawings.Add(new GraphicsRectangle());

            // The view publishes first, then changes the image.
            _messenger.Publish("msg.document.dochangedimage", new DoChangeImageMessage(slide.Id, "new.png"));
            // The new path is set only after publishing, and undo must restore A.png, the path the
            // slide held when the message went out.
            slide.Image.Path = "new.png";
            _undo.Undo();
            Assert.Equal("A.png", slide.Image.Path);
            _undo.Redo();
            Assert.Equal("new.png", slide.Image.Path);

            // A null path deletes the image. The test then clears the path and the drawings
            // itself, and undo must bring back both new.png and the single rectangle.
            _messenger.Publish("msg.document.dochangedimage", new DoChangeImageMessage(slide.Id, null));
            slide.Image.Path = null;
            slide.Drawings.Clear();
            _undo.Undo();
            Assert.Equal("new.png", slide.Image.Path);
            Assert.Single(slide.Drawings);
            _undo.Redo();
            Assert.Null(slide.Image.Path);
            Assert.Empty(slide.Drawings);
        }

        [Fact]
        public void Drawings_DrawRemoveMoveArrange_UndoRedo()
        {
            Open(":A");
            var slide = Find("A");
            var blur = new GraphicsBlur();
            var line = new GraphicsLine { X2 = 10, Y2 = 10 };
            var text = new GraphicsText { Text = "t" };
            slide.Drawings.AddRange(new GraphicsBase[] { blur, line });
            // Substring(8) drops the "Graphics" prefix of each type name, so GraphicsBlur shows as
            // Blur.
            Func<string> order = () => string.Join(",", slide.Drawings.Select(d => d.GetType().Name.Substring(8)));

            // Draw: the view has added the drawing already.
            slide.Drawings.Add(text);
            // The text was added before publishing, so undoing the draw takes it out and redoing
            // puts it back at the end.
            _messenger.Publish("msg.drawings.dodraw", new Drawing.DoDrawMessage { Graphics = text });
            _undo.Undo();
            Assert.Equal("Blur,Line", order());
            _undo.Redo();
            Assert.Equal("Blur,Line,Text", order());

            // Removal, unlike drawing, is done by the job itself: the text is gone right after
            // publishing.
            _messenger.Publish("msg.drawings.doremovedrawings", new Drawing.DoRemoveDrawingsMessage { Graphics = new GraphicsBase[] { text } });
            Assert.Equal("Blur,Line", order());
            _undo.Undo();
            Assert.Equal("Blur,Line,Text", order());
            _undo.Redo();
            Assert.Equal("Blur,Line", order());
            // This undo brings the text back, so the arrange steps below work on Blur, Line and
            // Text.
            _undo.Undo();

            line.Move(5, -3);
            // The line is moved before publishing, and the message carries the same offsets. Undo
            // therefore takes X1,Y1,X2,Y2 from 5,-3,15,7 back to 0,0,10,10, and redo applies +5,-3
            // again.
            _messenger.Publish("msg.drawings.drawingsmoved", new Drawing.DrawingsMovedMessage { DrawingIds = new[] { line.Id }, Dx = 5, Dy = -3 });
            _undo.Undo();
            Assert.Equal(new[] { 0d, 0, 10, 10 }, new[] { line.X1, line.Y1, line.X2, line.Y2 });
            _undo.Redo();
            Assert.Equal(new[] { 5d, -3, 15, 7 }, new[] { line.X1, line.Y1, line.X2, line.Y2 });

            // Sending back keeps the blur, which takes no part in arranging, at the bottom.
            _messenger.Publish("msg.drawings.dodrawingsarrange", new Drawing.DoDrawingsArrangeMessage
            {
                Action = Drawing.DoDrawingsArrangeMessage.ArrangeAction.SendToBack,
                DrawingIds = new[] { text.Id }
            });
            Assert.Equal("Blur,Text,Line", order());
            _undo.Undo();
            Assert.Equal("Blur,Line,Text", order());
            _undo.Redo();
            Assert.Equal("Blur,Text,Line", order());
            _messenger.Publish("msg.drawings.dodrawingsarrange", new Drawing.DoDrawingsArrangeMessage
            {
                Action = Drawing.DoDrawingsArrangeMessage.ArrangeAction.BringToFront,
                DrawingIds = new[] { blur.Id }
            });
            // Targeting the blur itself does move it to the top, giving Text,Line,Blur; undo
            // restores Blur,Text,Line.
            Assert.Equal("Text,Line,Blur", order());
            _undo.Undo();
            Assert.Equal("Blur,Text,Line", order());
        }

        [Fact]
        public void SlideMoved_AcrossSections_UndoRedo()
        {
            Open("S1:A,B", "S2:C");
            var a = Find("A");
            // The entry records A's old place, index 0 in S1, and its new one, index 2 in S2.
            var entry = new SlideDragContext<SlideModel>.SlideDragEntry(0, a, a.Section.Id) { NewIndex = 2, NewSectionId = SectionId("S2") };
            // The drag has moved the slide already.
            var slides = Global.CurrentDocument.Slides;
            // After Remove the list is B, C, so slides[1] is C. A takes C's section S2 and is
            // appended at index 2, as the drag would leave it.
            slides.Remove(a);
            a.Section = slides[1].Section;
            slides.Add(a);
            _messenger.Publish("msg.document.slidemoved", new SlideMovedMessage(new[] { entry }, 2));
            _undo.Undo();
            Assert.Equal("A@S1,B@S1,C@S2", Layout());
            _undo.Redo();
            Assert.Equal("B@S1,C@S2,A@S2", Layout());
        }

        [Fact]
        public void Storage_DocumentSurvivesSaveAndRead_ImagesIncluded()
        {
            var image = Path.GetTempFileName();
            File.WriteAllBytes(image, new byte[] { 1, 2, 3 });
            var doc = new Document
            {
                Name = "Steps",
                Options = new DocumentOptions { AuthorName = "Me", Description = "About", Title = "Steps" },
                Sections = new[]
                {
                    new Section { IsDefault = true, Slides = new[] { new Slide { Title = "loose" } } },
                    new Section
                    {
                        Title = "One",
                        Slides = new[]
                        {
                            new Slide
                            {
                                Title = "first", Description = "click",
                                Image = new SlideImage
                                {
                                    Path = image,
                                    Annotations = { new GraphicsLine { X2 = 4, ShapeOptions = new ShapeOptions { ArrowStyle = ArrowStyle.End } }, new GraphicsText { Text = "hi", Left = 2 } }
                                }
                            }
                        }
                    },
                    new Section { Title = "Two", Slides = new Slide[0] }
                }
            };
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ssx");
            var storage = new FileSystemStorageProvider();

            // Save must report success and must leave the source slide's image path as it was.
            Assert.True(storage.Save(doc, path, DocumentVersion.Current));
            Assert.Equal(image, doc.Sections[1].Slides[0].Image.Path);
            var read = storage.Read(path);

            Assert.Equal(path, read.Path);
            Assert.Equal(new[] { "Steps", "Me", "About" }, new[] { read.Name, read.Options.AuthorName, read.Options.Description });
            Assert.Equal(new[] { true, false, false }, read.Sections.Select(s => s.IsDefault));
            Assert.Equal(new[] { null, "One", "Two" }, read.Sections.Select(s => s.Title));
            Assert.Empty(read.Sections[2].Slides);
            var slide = read.Sections[1].Slides[0];
            Assert.Equal("click", slide.Description);
            // The read slide points at its own copy of the image, with the same three bytes,
            // rather than at the source file.
            Assert.NotEqual(image, slide.Image.Path);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(slide.Image.Path));
            Assert.Equal(ArrowStyle.End, Assert.IsType<GraphicsLine>(slide.Image.Annotations[0]).ShapeOptions.ArrowStyle);
            Assert.Equal("hi", Assert.IsType<GraphicsText>(slide.Image.Annotations[1]).Text);
            // A slide saved without an image reads back with Image null, and reading a file that
            // is not a document gives null.
            Assert.Null(read.Sections[0].Slides[0].Image);
            Assert.Null(storage.Read(image));
        }

        [Fact]
        public void Storage_VersionTellsLegacyFromCurrent()
        {
            var doc = new Document { Name = "d", Options = new DocumentOptions(), Sections = new Section[0] };
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ssx");
            var history = Path.ChangeExtension(path, ".sshistory");
            var storage = new FileSystemStorageProvider();

            storage.Save(doc, path, DocumentVersion.Current);
            // The same document is written by the V1 writer under .sshistory, beside the
            // current-format save, so GetDocumentVersion and Read must tell the two apart.
            DocumentRW.GetDocumentReader(DocumentVersion.V1).WriteToFile(history, doc);

            Assert.Equal(DocumentVersion.Current, storage.GetDocumentVersion(path));
            Assert.Equal(DocumentVersion.Legacy, storage.GetDocumentVersion(history));
            Assert.Equal(DocumentVersion.Legacy, storage.Read(history).Version);
        }

        [Fact]
        public void ModelMapper_UnsectionedSlides_ReopenUnsectioned_BesideTheSections()
        {
            // Unsectioned slides beside a named and an empty section: the placeholder is saved as
            // no slide, and the titles stay.
            var doc = Open(":A,B", "S1:C", "S2:").Map();
            // The untitled default section comes first in the mapped Document, followed by S1 and
            // S2, with slide counts 2, 1 and 0.
            Assert.Equal(new[] { true, false, false }, doc.Sections.Select(s => s.IsDefault));
            Assert.Equal(new[] { null, "S1", "S2" }, doc.Sections.Select(s => s.Title));
            Assert.Equal(new[] { 2, 1, 0 }, doc.Sections.Select(s => s.Slides.Length));
            // Mapping back again must rebuild S2's placeholder, shown as "_@S2", after the
            // unsectioned A and B.
            Global.CurrentDocument = doc.Map();
            Assert.Equal("A@,B@,C@S1,_@S2", Layout());
        }

        [Fact]
        public void Close_StopsTrackingTheClosedDocument()
        {
            var doc = Open(":A");
            // Force closes the document, after which Global.CurrentDocument is null.
            _messenger.Publish("msg.document.doclose", new DoCloseMessage { Force = true });
            Assert.Null(Global.CurrentDocument);
            // IsDirty is cleared by hand, so if any edit below set it again, tracking would still
            // be running on the closed model.
            doc.IsDirty = false;

            doc.Slides[0].Title = "B";
            doc.Slides[0].Drawings.Add(new GraphicsRectangle());
            doc.Slides.Add(new SlideModel());

            Assert.False(doc.IsDirty);
        }

        [Fact]
        public void WelcomeDocument_Reads()
        {
            // Reads the help file named in the General settings through the "fileSystem" provider;
            // it must hold slides, and every slide's image file must exist after reading.
            var doc = IoC.Resolve<IStorageProvider>("fileSystem").Read(IoC.Resolve<AppSettings.General>().PathToHelpFile);
            Assert.NotEmpty(doc.Sections.SelectMany(s => s.Slides));
            Assert.All(doc.Sections.SelectMany(s => s.Slides), s => Assert.True(File.Exists(s.Image.Path)));
        }
    }
}
