/*
 * Handles document-level messages for the one open document held in Global.CurrentDocument:
 * opening, closing and saving it, editing its slide list and sections, and recording image, crop
 * and drawing changes. Subscribe binds each topic string to one handler. Most editing handlers
 * change the shared Slides collection or a slide, then push a GenericUndoAction. Its first
 * delegate reverses the change and its second repeats it, often by publishing a message with
 * IsUndo set so the same handler runs again. Sections have no list of their own: each slide points
 * to a SlideSectionModel, and a SlideEmptyModel placeholder keeps a section that has no real
 * slide. Ids come from ModelIdGenerator under the keys "slides" and "sections" and go back to it
 * when slides are removed or sections dissolved.
 */
using Microsoft.Win32;
using PD.Controls;
using PD.Core.Messaging;
using PD.Core.Models;
using PD.Core.PDSettings;
using PD.Core.StorageProvider;
using PD.Core.UndoManager;
using ProcessDocumentor.Metro.Controls;
using ProcessDocumentor.Metro.Helpers;
using static ProcessDocumentor.Metro.Messages.Document;
using ProcessDocumentor.Metro.Models;
using ProcessDocumentor.Metro.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using ISettingsManager = PD.Core.PDSettings.ISettingsManager;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;


namespace ProcessDocumentor.Metro
{

    public partial class DocumentMessageListener : BaseMessageListener
    {
        /// <summary>
        /// Settings source; DoCreateSlide and VerifyIfElementsShouldBeDeleted call Get on it again
        /// each time rather than using the _gsettings value read once in the constructor.
        /// </summary>
        private readonly ISettingsManager _settings;
        /// <summary>
        /// History shared by all handlers: each edit pushes one GenericUndoAction here, and every
        /// teardown of the current document calls Reset so no entry outlives the document it points
        /// at.
        /// </summary>
        private readonly IUndoManager _undoManager;
        /// <summary>
        /// General settings read once at construction; in this class only DoCrop uses it, to make
        /// the temp file name for the cropped image.
        /// </summary>
        private readonly PD.Core.PDSettings.AppSettings.General _gsettings;

        public DocumentMessageListener(PD.Core.Messaging.IMessenger messenger, ISettingsManager settings, IUndoManager undoManager)
            : base(messenger)
        {
            _settings = settings;
            _gsettings = _settings.Get<PD.Core.PDSettings.AppSettings.General>();
            _undoManager = undoManager;
        }

        /// <summary>
        /// Topic strings must match those used by publishers exactly, including the topics the undo
        /// and redo delegates below publish to re-enter these handlers, such as
        /// "msg.document.doremoveslide" and "msg.document.doaddslide". The drawing topics carry
        /// message types from PD.Core rather than the local Document messages.
        /// </summary>
        protected override void Subscribe()
        {
            _messenger.Subscribe<DoOpenMessage>(this, "msg.document.doopen", DoOpen);
            _messenger.Subscribe<DoCloseMessage>(this, "msg.document.doclose", DoClose);
            _messenger.Subscribe<DoSaveMessage>(this, "msg.document.dosave", DoSave);

            _messenger.Subscribe<DoAddSlideMessage>(this, "msg.document.doaddslide", DoAddSlide);
            _messenger.Subscribe<DoCreateSlideMessage>(this, "msg.document.docreateslide", DoCreateSlide);
            _messenger.Subscribe<DoRemoveSlideMessage>(this, "msg.document.doremoveslide", DoRemoveSlide);
            _messenger.Subscribe<DoDuplicateSlideMessage>(this, "msg.document.doduplicateslide", DoDuplicateSlide);

            _messenger.Subscribe<DoAddSectionMessage>(this, "msg.document.doaddsection", DoAddSection);
            _messenger.Subscribe<DoRemoveSectionMessage>(this, "msg.document.doremovesection", DoRemoveSection);
            _messenger.Subscribe<DoRenameSectionMessage>(this, "msg.document.dorenamesection", DoRenameSection);
            _messenger.Subscribe<DoSectionMoveUpMessage>(this, "msg.document.dosectionmoveup", DoSectionMoveUp);
            _messenger.Subscribe<DoSectionMoveDownMessage>(this, "msg.document.dosectionmovedown", DoSectionMoveDown);

            _messenger.Subscribe<DoImportImagesMessage>(this, "msg.document.doimportimages", DoImportImages);

            _messenger.Subscribe<DoChangeImageMessage>(this, "msg.document.dochangedimage", DoChangeImage);

            _messenger.Subscribe<PD.Core.Messages.Document.DoCropMessage>(this, "msg.drawings.docrop", DoCrop);

            _messenger.Subscribe<PD.Core.Messages.Document.DoDrawMessage>(this, "msg.drawings.dodraw", DoDraw);
            _messenger.Subscribe<PD.Core.Messages.Document.DoRemoveDrawingsMessage>(this, "msg.drawings.doremovedrawings", DoRemoveDrawings);

            _messenger.Subscribe<SlideMovedMessage>(this, "msg.document.slidemoved", SlideMoved);
            _messenger.Subscribe<PD.Core.Messages.Document.DrawingsMovedMessage>(this, "msg.drawings.drawingsmoved", DrawingsMoved);

            _messenger.Subscribe<PD.Core.Messages.Document.DoDrawingsArrangeMessage>(this, "msg.drawings.dodrawingsarrange", DoDrawingsArrange);
        }

        /// <summary>
        /// Always clears the current document first: with Force it is torn down without asking,
        /// otherwise TryCloseCurrentDocument may prompt and can abort the open by returning false.
        /// Only then is a new document loaded, either from a file the user picks (Mode New) or from
        /// the model carried by the message (Mode Existing).
        /// </summary>
        private void DoOpen(DoOpenMessage e)
        {
            if (Global.CurrentDocument != null)
            {
                if (e.Force)
                {
                    // Teardown order: listeners hear "closing" while the document still exists,
                    // then tracking is switched off, the global is cleared, undo history is
                    // dropped, and "closed" is sent last.
                    _messenger.Publish<Messages.UI.DocumentClosingMessage>("msg.ui.documentclosing",
                        new Messages.UI.DocumentClosingMessage());
                    Global.CurrentDocument.DisableChangeTracking();
                    Global.CurrentDocument = null;
                    _undoManager.Reset();
                    _messenger.Publish<Messages.UI.DocumentClosedMessage>("msg.ui.documentclosed",
                        new Messages.UI.DocumentClosedMessage());
                }
                else if (!TryCloseCurrentDocument())
                    return;
            }

            // Mode New shows an open-file dialog for the two listed extensions; cancelling the
            // dialog leaves no document open, since the previous one is already closed.
            if (e.Mode == DoOpenMessage.OpenMode.New)
            {
                var openFileDialog = new OpenFileDialog
                {
                    DefaultExt = ".ssx",
                    Filter = "All StepShot Documents|*.sshistory;*.ssx"
                };

                if (openFileDialog.ShowDialog() == true)
                {
                    _messenger.Publish<Messages.UI.DocumentOpeningMessage>("msg.ui.documentopening",
                        new Messages.UI.DocumentOpeningMessage());

                    // The storage provider is resolved by the name "fileSystem" on every call;
                    // DoSave resolves it the same way.
                    var storage = Bobasoft.IoC.Resolve<IStorageProvider>("fileSystem");
                    Document document = null;

                    // Read runs on a worker task, so the busy-begin message is published from that
                    // thread. The continuation runs on the synchronization context current when
                    // DoOpen runs, which therefore must have one, and touches Global state and the
                    // message box there. ContinueWith runs whether or not Read threw, so an
                    // exception from Read leaves document null and ends in the error branch.
                    Task.Factory.StartNew(() =>
                    {
                        _messenger.Publish("msg.ui.globalbusybegin");
                        document = storage.Read(openFileDialog.FileName);
                    }).ContinueWith(t =>
                    {
                        // Both a null result and a failed read end here; busy state is closed
                        // before the message box, and Global.CurrentDocument stays null because
                        // the earlier document was already closed.
                        if (document == null)
                        {
                            _messenger.Publish("msg.ui.globalbusyend");
                            MessageBox.Show("Error occurred while opening the file. Seems like file is corrupted.", "Error",
                                MessageBoxButton.OK);
                            return;
                        }

                        // GetDocumentVersion reads the file a second time after Read. For a Legacy
                        // file the path is cleared, so the mapped document does not carry the old
                        // file's location.
                        if (storage.GetDocumentVersion(openFileDialog.FileName) == DocumentVersion.Legacy)
                            document.Path = string.Empty;

                        // The core Document is mapped into the UI model, and change tracking is
                        // switched on only after that model is assigned to the global.
                        Global.CurrentDocument = ProcessDocumentor.Metro.Models.ModelMapper.Map(document);
                        Global.CurrentDocument.EnableChangeTracking();

                        _messenger.Publish<Messages.UI.DocumentOpenedMessage>("msg.ui.documentopened",
                            new Messages.UI.DocumentOpenedMessage());
                        _messenger.Publish("msg.ui.globalbusyend");
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
            else if (e.Mode == DoOpenMessage.OpenMode.Existing)
            {
                // Mode Existing maps e.Document directly on the calling thread: no dialog, no
                // storage read and no busy messages, only the opening and opened notifications
                // around the assignment.
                _messenger.Publish<Messages.UI.DocumentOpeningMessage>("msg.ui.documentopening",
                    new Messages.UI.DocumentOpeningMessage());

                Global.CurrentDocument = ProcessDocumentor.Metro.Models.ModelMapper.Map(e.Document);
                Global.CurrentDocument.EnableChangeTracking();

                _messenger.Publish<Messages.UI.DocumentOpenedMessage>("msg.ui.documentopened",
                    new Messages.UI.DocumentOpenedMessage());
            }
        }

        /// <summary>
        /// Returns true when there is no document or it was closed, false when the close must not
        /// go on. A clean document closes without a prompt. A dirty one asks Yes, No or Cancel: No
        /// discards the changes and closes, Cancel keeps everything, and Yes saves first.
        /// </summary>
        private bool TryCloseCurrentDocument()
        {
            if (Global.CurrentDocument != null)
            {
                if (Global.CurrentDocument.IsDirty)
                {
                    var mbr = MessageBox.Show("Document was changed. Would you like to save it?", "Document was changed.",
                        MessageBoxButton.YesNoCancel);
                    if (mbr == MessageBoxResult.Yes)
                    {
                        // A document that was never saved cannot be written in place, so the user
                        // is sent to the Save As page and this close attempt returns false with
                        // the document still open; the caller has to try closing again later.
                        if (!Global.CurrentDocument.IsSaved)
                        {
                            _messenger.Publish<Messages.UINavigation.GoToFileMenuMessage>(
                                "msg.uinav.gotofilemenu",
                                new Messages.UINavigation.GoToFileMenuMessage(FileMenuPageType.SaveAs));

                            return false;
                        }

                        // Reuses DoSave with a default message, which holds the ShowDialog value
                        // its constructor gives it. A save that failed leaves the document dirty,
                        // and the close is abandoned so nothing is lost.
                        DoSave(new DoSaveMessage());
                        if (Global.CurrentDocument.IsDirty)
                            return false;
                    }
                    else if (mbr == MessageBoxResult.Cancel)
                    {
                        return false;
                    }
                }

                // Same teardown sequence as the forced path in DoOpen and DoClose, reached after a
                // clean document, a No answer, or a save that cleared IsDirty.
                _messenger.Publish<Messages.UI.DocumentClosingMessage>("msg.ui.documentclosing",
                    new Messages.UI.DocumentClosingMessage());
                Global.CurrentDocument.DisableChangeTracking();
                Global.CurrentDocument = null;
                _undoManager.Reset();
                _messenger.Publish<Messages.UI.DocumentClosedMessage>("msg.ui.documentclosed",
                    new Messages.UI.DocumentClosedMessage());
            }

            return true;
        }

        /// <summary>
        /// Forced closing skips the prompt. Otherwise a refusal from TryCloseCurrentDocument is
        /// reported by setting e.Cancel on the message, which is the only result this handler gives
        /// back. With no document open nothing happens and Cancel is left as it was.
        /// </summary>
        private void DoClose(DoCloseMessage e)
        {
            if (Global.CurrentDocument != null)
            {
                if (e.Force)
                {
                    _messenger.Publish<Messages.UI.DocumentClosingMessage>("msg.ui.documentclosing",
                        new Messages.UI.DocumentClosingMessage());
                    Global.CurrentDocument.DisableChangeTracking();
                    Global.CurrentDocument = null;
                    _undoManager.Reset();
                    _messenger.Publish<Messages.UI.DocumentClosedMessage>("msg.ui.documentclosed",
                        new Messages.UI.DocumentClosedMessage());
                }
                else if (!TryCloseCurrentDocument())
                    e.Cancel = true;
            }
        }

        /// <summary>
        /// Four cases, chosen by IsSaved and e.ShowDialog. Saved with a dialog is Save As with the
        /// current path filled in. Saved without a dialog writes in place and also posts a
        /// notification. Unsaved with a dialog is Save As with a file name made from the document
        /// name. Unsaved without a dialog only opens the Save As page and writes nothing. Every
        /// write uses DocumentVersion.Current, and cancelling a dialog publishes nothing.
        /// </summary>
        private void DoSave(DoSaveMessage e)
        {
            if (Global.CurrentDocument == null)
                return;

            var storage = Bobasoft.IoC.Resolve<IStorageProvider>("fileSystem");

            if (Global.CurrentDocument.IsSaved == true)
            {
                if (e.ShowDialog == true)
                {
                    // The UI model is mapped to a core Document before the dialog opens; that
                    // mapped object is what gets written, and its Path fills in the dialog's file
                    // name.
                    var currentDoc = ModelMapper.Map(Global.CurrentDocument);

                    var saveFileDialog = new Microsoft.Win32.SaveFileDialog
                    {
                        DefaultExt = ".ssx",
                        Filter = "StepShot Document|*.ssx",
                        FileName = currentDoc.Path
                    };

                    if (saveFileDialog.ShowDialog() == true)
                    {
                        // Saving is announced only after the user confirms the dialog, so a
                        // cancelled dialog produces neither saving nor saved messages.
                        _messenger.Publish<Messages.UI.DocumentSavingMessage>(
                            "msg.ui.documentsaving",
                            new Messages.UI.DocumentSavingMessage());

                        // A failed save keeps the document dirty and reports the failure, as the
                        // plain save does.
                        if (!storage.Save(currentDoc, saveFileDialog.FileName, DocumentVersion.Current))
                        {
                            MessageBox.Show("Could not save the file to given location.", "StepShot",
                                MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            _messenger.Publish<Messages.UI.DocumentSavedMessage>(
                                "msg.ui.documentsaved",
                                new Messages.UI.DocumentSavedMessage { IsFailed = true });
                            return;
                        }

                        // Path and IsDirty change only after storage.Save reports success, so a
                        // failed write keeps the old path and the dirty flag.
                        Global.CurrentDocument.Path = saveFileDialog.FileName;
                        Global.CurrentDocument.IsDirty = false;

                        _messenger.Publish<Messages.UI.DocumentSavedMessage>(
                            "msg.ui.documentsaved",
                            new Messages.UI.DocumentSavedMessage());
                    }
                }
                else
                {
                    // In-place save to Global.CurrentDocument.Path; DocumentSavingMessage goes out
                    // before the write, and after success the saved message is followed by a
                    // notification carrying Resources.Document_SavedSuccessfully.
                    _messenger.Publish<Messages.UI.DocumentSavingMessage>(
                        "msg.ui.documentsaving",
                        new Messages.UI.DocumentSavingMessage());

                    // On failure the document stays dirty and DocumentSavedMessage is still sent,
                    // with IsFailed set, so listeners waiting for the save can finish.
                    if (!storage.Save(ModelMapper.Map(Global.CurrentDocument), Global.CurrentDocument.Path, DocumentVersion.Current))
                    {
                        MessageBox.Show("Could not save the file to given location.", "StepShot",
                            MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        _messenger.Publish<Messages.UI.DocumentSavedMessage>(
                            "msg.ui.documentsaved",
                            new Messages.UI.DocumentSavedMessage { IsFailed = true });
                        return;
                    }

                    Global.CurrentDocument.IsDirty = false;
                    _messenger.Publish<Messages.UI.DocumentSavedMessage>(
                        "msg.ui.documentsaved",
                        new Messages.UI.DocumentSavedMessage());

                    _messenger.Publish<Messages.Notifications.ApplicationNotificationMessage>(
                        "msg.notification",
                        new Messages.Notifications.ApplicationNotificationMessage
                            { Notification = Resources.Document_SavedSuccessfully });
                }
            }
            else
            {
                if (e.ShowDialog == true)
                {
                    // Unsaved document: the dialog starts from a file name built by
                    // FileUtility.GenerateFileName from the document's Name and the ".ssx" default
                    // extension, and no initial path is set.
                    var currentDoc = ModelMapper.Map(Global.CurrentDocument);
                    var saveFileDialog = new Microsoft.Win32.SaveFileDialog
                    {
                        DefaultExt = ".ssx",
                        Filter = "StepShot Document|*.ssx"
                    };
                    saveFileDialog.FileName = FileUtility.GenerateFileName(currentDoc.Name, saveFileDialog.DefaultExt);

                    if (saveFileDialog.ShowDialog() == true)
                    {
                        _messenger.Publish<Messages.UI.DocumentSavingMessage>(
                            "msg.ui.documentsaving",
                            new Messages.UI.DocumentSavingMessage());

                        if (!storage.Save(currentDoc, saveFileDialog.FileName, DocumentVersion.Current))
                        {
                            MessageBox.Show("Could not save the file to given location.", "StepShot",
                                MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            _messenger.Publish<Messages.UI.DocumentSavedMessage>(
                                "msg.ui.documentsaved",
                                new Messages.UI.DocumentSavedMessage { IsFailed = true });
                            return;
                        }

                        // As in the other Save As branch, the chosen file becomes the document's
                        // Path only after a successful write.
                        Global.CurrentDocument.Path = saveFileDialog.FileName;
                        Global.CurrentDocument.IsDirty = false;

                        _messenger.Publish<Messages.UI.DocumentSavedMessage>(
                            "msg.ui.documentsaved",
                            new Messages.UI.DocumentSavedMessage());
                    }
                }
                else
                {
                    // No dialog was asked for and there is no path to write to, so the user is
                    // sent to the Save As page; no saving or saved message is published here.
                    _messenger.Publish(
                        "msg.uinav.gotofilemenu", new Messages.UINavigation.GoToFileMenuMessage(
                            FileMenuPageType.SaveAs));
                }
            }
        }

        /// <summary>
        /// Each tuple gives a target index (null or -1 means append) and a slide. The handler
        /// serves both fresh adds and the undo of removals, where DoRemoveSlide and DoRemoveSection
        /// pass the slides they took out together with their old indexes. Tuples are applied in
        /// order, so each index is read against the list as the earlier inserts left it.
        /// </summary>
        private void DoAddSlide(DoAddSlideMessage e)
        {
            var slides = Global.CurrentDocument.Slides;

            foreach (var slide in e.Slides)
            {
                int index;
                if (slide.Item1 == null || slide.Item1 == -1)
                    index = slides.Count;
                else
                    index = slide.Item1.Value;

                // Real slides get a new id from the generator every time, including slides being
                // restored, whose old ids were handed back on removal. Placeholders keep the id
                // they carry and get no drawings versioning.
                if (!(slide.Item2 is SlideEmptyModel))
                {
                    slide.Item2.Id = ModelIdGenerator.GetInt("slides");
                    slide.Item2.EnableDrawingsVersioning();
                }
                // Sections are matched by Id, and a match makes the slide share the document's
                // existing SlideSectionModel instance. That matters because the placeholder
                // cleanup below and the other handlers compare sections by reference. With no
                // match, the incoming section object itself is given a new section id.
                if (slide.Item2.Section != null)
                {
                    var section =
                        slides.Where(s => s.Section != null).Select(s => s.Section).FirstOrDefault(
                            s => s.Id == slide.Item2.Section.Id);
                    if (section != null)
                        slide.Item2.Section = section;
                    else
                        slide.Item2.Section.Id = ModelIdGenerator.GetInt("sections");
                }

                slides.Insert(index, slide.Item2);

                // A real slide now exists in the section, so its placeholders are dropped; the
                // slide just inserted is excluded, which keeps a placeholder being restored on its
                // own. A slide with no section removes the placeholders that have no section.
                var toBeDel = slides.Where(s => s != slide.Item2
                    && s.Section == slide.Item2.Section
                    && s is SlideEmptyModel).ToArray();

                foreach (var s in toBeDel)
                    slides.Remove(s);
            }

            _messenger.Publish<Messages.UI.DoSelectSlideMessage>("msg.ui.doselectslide",
               new Messages.UI.DoSelectSlideMessage(e.Slides.Select(s => s.Item2.Id).ToArray()));

            // Undo removes the slides by the ids e.Slides holds when undo runs, which are the ids
            // given by the latest run of this handler. IsUndo on the removal skips its
            // confirmation and notification. Redo republishes the same message with IsUndo set.
            var action = new GenericUndoAction(() =>
            {
                _messenger.Publish("msg.document.doremoveslide", new DoRemoveSlideMessage(e.Slides.Select(s => s.Item2.Id).ToArray(), false) { IsUndo = true });
            },
            () =>
            {
                e.IsUndo = true;
                _messenger.Publish("msg.document.doaddslide", e);
            }) { Name = "DoAddSlide" };
            _undoManager.Push(action);

            // Runs after the undo entry is pushed, so a trim forced by the keep-last setting is
            // recorded as its own undo step; a replay leaves that step to the undo manager.
            if (!e.IsUndo)
                VerifyIfElementsShouldBeDeleted();
        }

        /// <summary>
        /// Blank mode copies Assets/no.image.png from the application's startup folder into a new
        /// temp png and uses that copy as the slide image; any other mode leaves the image path
        /// null. File.Copy throws if the asset is missing.
        /// </summary>
        private void DoCreateSlide(DoCreateSlideMessage e)
        {
            string imagePath = null;
            var slides = Global.CurrentDocument.Slides;

            if (e.Mode == DoCreateSlideMessage.CreationMode.Blank)
            {
                var settings = _settings.Get<PD.Core.PDSettings.AppSettings.General>();

                imagePath = settings.GenerateTempFileName("", "png");

                var source = Path.Combine(System.Windows.Forms.Application.StartupPath, "Assets", "no.image.png");

                File.Copy(source, imagePath);
            }

            //group
            var section = e.Section;
            // Section resolution as in DoAddSlide: reuse the document's section instance with the
            // same Id, or give the incoming section a new id.
            if (section != null)
            {
                var sec =
                    slides.Where(s => s.Section != null).Select(s => s.Section).FirstOrDefault(
                        s => s.Id == section.Id);
                if (sec != null)
                    section = sec;
                else
                    section.Id = ModelIdGenerator.GetInt("sections");
            }
            //group

            var model = new SlideModel { Section = section, Image = { Path = imagePath } };

            // A null Index appends. Insert throws if Index is beyond the current count.
            int index = e.Index ?? slides.Count;

            model.Id = ModelIdGenerator.GetInt("slides");
            model.EnableDrawingsVersioning();
            slides.Insert(index, model);

            // The new slide is a real slide, so only the placeholders of its section match and are
            // removed.
            var toBeDel = slides.Where(s => s.Section == section && s is SlideEmptyModel).ToArray();

            foreach (var s in toBeDel)
                slides.Remove(s);

            _messenger.Publish<Messages.UI.DoSelectSlideMessage>("msg.ui.doselectslide",
                new Messages.UI.DoSelectSlideMessage(new[] { model.Id }));

            //group
            var slideForUndo = model;
            var action = new GenericUndoAction(() =>
            {
                _messenger.Publish("msg.document.doremoveslide", new DoRemoveSlideMessage(new[] { slideForUndo.Id }, false) { IsUndo = true });
            },
            () =>
            {
                e.IsUndo = true;
                _messenger.Publish("msg.document.docreateslide", e);
            }) { Name = "DoCreateSlide" };
            //group

            _undoManager.Push(action);

            if (!e.IsUndo)
                VerifyIfElementsShouldBeDeleted();
        }

        /// <summary>
        /// When KeepLastImages is on and the count of real slides is above NumberOfImagesToKeep, the
        /// first real slide is removed. For example, keep 20 with 21 slides removes the first only.
        /// One call removes at most one slide. Placeholders are skipped: they all share the unset
        /// id, whose return to the id generator throws.
        /// </summary>
        private void VerifyIfElementsShouldBeDeleted()
        {
            var settings = _settings.Get<PD.Core.PDSettings.AppSettings.General>();
            var actualSlides = Global.CurrentDocument.Slides.FilterOnlyActualSlides().ToArray();
            if (settings.KeepLastImages && actualSlides.Length > settings.NumberOfImagesToKeep)
            {
                _messenger.Publish<DoRemoveSlideMessage>(
                    "msg.document.doremoveslide", new DoRemoveSlideMessage(new[] { actualSlides[0].Id }, true));
            }
        }

        /// <summary>
        /// Does nothing, and records no undo entry, when none of the ids names a real slide, so
        /// placeholders or unknown ids alone are ignored.
        /// </summary>
        private void DoRemoveSlide(DoRemoveSlideMessage e)
        {
            // Counts the real slides of the document that e.Slides names. This count is shown in
            // the confirmation and notification texts.
            int slidesCount = Global.CurrentDocument.Slides.FilterOnlyActualSlides().Count(s => e.Slides.Contains(s.Id));
            if (slidesCount == 0)
                return;

            // The confirmation is skipped for undo replays and for forced removals such as the
            // keep-last trim, and both also skip the notification further down.
            if (!e.IsUndo && !e.ForceRemove)
            {
                if (!ConfirmRemoveSlides(slidesCount))
                    return;
            }

            var slides = Global.CurrentDocument.Slides;
            var deleted = new List<Tuple<int?, SlideModel>>();

            var slideIds = slides.FilterOnlyActualSlides().Select(s => s.Id).ToList();
            // Picks the first real slide not being removed after the position of the largest
            // selected id. If there is none, it picks the last id not being removed. A result of
            // int.MinValue (the unset id; 0 is a real one) means none is left, and the selection is
            // cleared.
            int indexOfMax = slideIds.IndexOf(e.Slides.Max()) + 1;
            int newSelectedSlide = slideIds.Skip(indexOfMax).Except(e.Slides).DefaultIfEmpty(slideIds.Except(e.Slides).DefaultIfEmpty(int.MinValue).Last()).First();

            // Collected in document order before anything is removed, so each slide's index below
            // is read from the list as earlier removals left it.
            var toRemove = slides.Where(s => e.Slides.Contains(s.Id)).ToArray();

            foreach (var slide in toRemove)
            {
                int index = slides.IndexOf(slide);

                // The id goes back to the generator and drawings versioning is switched off before
                // the slide leaves the collection.
                ModelIdGenerator.ReturnInt("slides", slide.Id);
                slide.DisableDrawingsVersioning();

                slides.Remove(slide);

                // Inserting at the front reverses the list, so replaying it through DoAddSlide
                // restores positions. Example: slides A at 2 and B at 5. A is removed at 2, then B
                // is found at 4, giving [(4, B), (2, A)]. DoAddSlide inserts B at 4 and then A at
                // 2, which pushes B back to 5.
                deleted.Insert(0, new Tuple<int?, SlideModel>(index, slide));

                // When the removed slide was the last one of its section, a placeholder takes its
                // old index so the section stays in the list.
                if (slides.Count(i => i.Section == slide.Section) == 0)
                {
                    slides.Insert(index, new SlideEmptyModel { Section = slide.Section });
                }
            }

            // int.MinValue marks that no real slide remains outside the removal, and then the
            // selection is cleared by passing null.
            if (newSelectedSlide != int.MinValue)
                _messenger.Publish<Messages.UI.DoSelectSlideMessage>("msg.ui.doselectslide",
                    new Messages.UI.DoSelectSlideMessage(new[] { newSelectedSlide }));
            else
                _messenger.Publish<Messages.UI.DoSelectSlideMessage>("msg.ui.doselectslide",
                    new Messages.UI.DoSelectSlideMessage(null));

            if (!e.IsUndo && !e.ForceRemove)
            {
                _messenger.Publish<Messages.Notifications.ApplicationNotificationMessage>(
                    "msg.notification",
                    new Messages.Notifications.ApplicationNotificationMessage
                    {
                        Notification = String.Format(Resources.SlidesExplorerViewModel_DoDeleteSlide_Successfully_removed_0_slides, slidesCount)
                    });
            }

            var deletedSnapshot = deleted.ToArray();

            // Undo restores the removed slides through DoAddSlide with IsUndo set, so the
            // keep-last check is not run again. Redo republishes e with IsUndo set, so it removes
            // without asking.
            var action = new GenericUndoAction(() =>
            {
                _messenger.Publish("msg.document.doaddslide", new DoAddSlideMessage(deletedSnapshot) { IsUndo = true });
            },
            () =>
            {
                e.IsUndo = true;
                _messenger.Publish("msg.document.doremoveslide", e);
            }) { Name = "DoRemoveSlide" };
            _undoManager.Push(action);
        }

        /// <summary>
        /// Clones every slide named in e.Slides and inserts the clones one after another from
        /// e.Index. Example: Index 4 with two slides places the clones at 4 and 5. All clones join
        /// the section whose Id is e.SectionId; with no SectionId or no match they have no section.
        /// Nothing happens when no id matches a slide.
        /// </summary>
        private void DoDuplicateSlide(DoDuplicateSlideMessage e)
        {
            var slides = Global.CurrentDocument.Slides;

            // The distinct sections include null for unsectioned slides, which the lookup below
            // skips with its null check.
            var sections = slides.Select(s => s.Section).Distinct().ToArray();
            var toDuplicate = slides.Where(s => e.Slides.Contains(s.Id)).ToArray();
            if (toDuplicate.Length == 0)
                return;

            var section = e.SectionId.HasValue ? sections.FirstOrDefault(s => s != null && s.Id == e.SectionId) : null;

            var index = e.Index;

            // Clones are made before any insert, so the new slides cannot be picked up as sources;
            // each clone then gets its own id and versioning.
            var result = toDuplicate.Select(s => s.Clone()).ToArray();
            foreach (var slide in result)
            {
                slide.Id = ModelIdGenerator.GetInt("slides");
                slide.Section = section;
                slide.EnableDrawingsVersioning();
                slides.Insert(index++, slide);
            }

            var ids = toDuplicate.Select(s => s.Id).ToArray();
            var cloneids = result.Select(c => c.Id).ToArray();
            _messenger.Publish<Messages.UI.DoSelectSlideMessage>("msg.ui.doselectslide",
               new Messages.UI.DoSelectSlideMessage( cloneids ));

            // Undo removes the clones by the ids they got here and reselects the originals. Redo
            // republishes e with IsUndo set, which duplicates again with new ids.
            var action = new GenericUndoAction(() =>
            {
                _messenger.Publish("msg.document.doremoveslide", new DoRemoveSlideMessage(cloneids, false) { IsUndo = true });
                _messenger.Publish<Messages.UI.DoSelectSlideMessage>("msg.ui.doselectslide",
                        new Messages.UI.DoSelectSlideMessage(ids));
            },
            () =>
            {
                e.IsUndo = true;
                _messenger.Publish("msg.document.doduplicateslide", e);
            }) { Name = "DoDuplicateSlide" };
            _undoManager.Push(action);
        }

        /// <summary>
        /// Two modes. With e.Index the new section is built around a position in the list, and undo
        /// may have to remove more than one section. Without it, the slides listed in e.Slides move
        /// into one new section and keep their places.
        /// </summary>
        private void DoAddSection(DoAddSectionMessage e)
        {
            var slides = Global.CurrentDocument.Slides;

            if (e.Index.HasValue)
            {
                var index = e.Index.Value;
                var sectionsForUndo = new List<int>();

                // Without CreateEmptySlide, the run of consecutive slides from index that share
                // firstInSet's section (same Id, or the same reference, both null included) moves
                // into the new section. firstInSet is used only when index lies inside the list.
                if (!e.CreateEmptySlide)
                {
                    var firstInSet = index < slides.Count ? slides.ElementAt(index) : slides.Last();
                    if (index < slides.Count)
                    {
                        var found = new List<SlideModel>();
                        int iterator = index;
                        while (iterator < slides.Count
                               && ((slides[iterator].Section != null && firstInSet.Section != null &&
                                    slides[iterator].Section.Id == firstInSet.Section.Id) ||
                                   (slides[iterator].Section == firstInSet.Section)))
                        {
                            found.Add(slides[iterator]);
                            iterator++;
                        }

                        if (found.Count != 0)
                        {
                            var section = new SlideSectionModel { Title = e.Title, Id = ModelIdGenerator.GetInt("sections") };
                            sectionsForUndo.Add(section.Id);
                            // Example: [A(s1), B(s1), C(s2)] at index 0 gives found [A, B]. A is
                            // the first slide of s1, so a placeholder for s1 goes in before it,
                            // giving [P(s1), A(new), B(new), C(s2)]. B is not first any more,
                            // because P now is. An unsectioned slide at index 0 gets no
                            // placeholder.
                            foreach (var s in found)
                            {
                                int i = slides.IndexOf(s);
                                if (s.Section != null || i != 0)
                                {
                                    if (slides.First(item => item.Section == s.Section) == s)
                                        slides.Insert(i++, new SlideEmptyModel { Section = firstInSet.Section });
                                }
                                // Remove, reassign and reinsert at the same index keep the order
                                // while ObservableCollection raises a remove and an add for the
                                // slide.
                                slides.Remove(s);
                                s.Section = section;
                                slides.Insert(i, s);
                            }
                        }
                        else
                        {
                            var section = new SlideSectionModel { Title = e.Title, Id = ModelIdGenerator.GetInt("sections") };
                            sectionsForUndo.Add(section.Id);
                            slides.Insert(index, new SlideEmptyModel { Section = section });
                        }
                    }
                    else
                    {
                        // An index at or past the end gets an empty new section, shown by a
                        // placeholder inserted at that index.
                        var section = new SlideSectionModel { Title = e.Title, Id = ModelIdGenerator.GetInt("sections") };
                        sectionsForUndo.Add(section.Id);
                        slides.Insert(index, new SlideEmptyModel { Section = section });
                    }

                    // If any slide is still unsectioned, an auto-titled section is created. Every
                    // slide from the start up to and including the last unsectioned one moves into
                    // it, whatever section it had. Example: [U1, S(s1), U2, X(new)] puts U1, S and
                    // U2 in the auto section.
                    var unsectionedModel = slides.LastOrDefault(i => i.Section == null);
                    if (unsectionedModel != null)
                    {
                        var autoTitleSection = new SlideSectionModel
                                               {
                                                   Title = Properties.Resources.Document_Section_Title_AutoTitle,
                                                   Id = ModelIdGenerator.GetInt("sections")
                                               };
                        sectionsForUndo.Add(autoTitleSection.Id);
                        var slidesToReassign = new List<SlideModel>();
                        int lastUnsectionedIndex = slides.IndexOf(unsectionedModel);
                        // The slides are collected first because the remove and reinsert loop
                        // below changes the collection while it runs.
                        for (int q = 0; q <= lastUnsectionedIndex; q++)
                            slidesToReassign.Add(slides[q]);
                        foreach (var s in slidesToReassign)
                        {
                            int ii = slides.IndexOf(s);
                            slides.Remove(s);
                            s.Section = autoTitleSection;
                            slides.Insert(ii, s);
                        }
                    }
                }
                else
                {
                    // With CreateEmptySlide only a placeholder for the new section is inserted at
                    // the index; no existing slide changes section.
                    var section = new SlideSectionModel { Title = e.Title, Id = ModelIdGenerator.GetInt("sections") };
                    sectionsForUndo.Add(section.Id);
                    slides.Insert(e.Index.Value, new SlideEmptyModel { Section = section });
                }

                _messenger.Publish<Messages.UI.DoDisplaySectionMessage>("msg.ui.dodisplaysection",
                    new Messages.UI.DoDisplaySectionMessage(true));

                // Undo removes the created sections newest first, one DoRemoveSectionMessage per
                // id. Redo republishes e with IsUndo set, which creates sections with new ids.
                var action = new GenericUndoAction(() =>
                {
                    foreach (var item in sectionsForUndo.AsEnumerable().Reverse())
                    {
                        _messenger.Publish("msg.document.doremovesection", new DoRemoveSectionMessage(new[] { item }) { IsUndo = true });
                    }
                },
                () =>
                {
                    e.IsUndo = true;
                    _messenger.Publish("msg.document.doaddsection", e);
                }) { Name = "DoAddSection-1" };
                _undoManager.Push(action);
            }
            else
            {
                // Slide-id mode: only the listed slides change section, and each is reinserted at
                // its own index, so the order does not change.
                var selectedSlides = slides.Where(s => e.Slides.Contains(s.Id)).ToArray();
                var section = new SlideSectionModel { Title = e.Title, Id = ModelIdGenerator.GetInt("sections") };
                foreach (var slide in selectedSlides)
                {
                    int i = slides.IndexOf(slide);
                    slides.Remove(slide);
                    slide.Section = section;
                    slides.Insert(i, slide);
                }

                _messenger.Publish<Messages.UI.DoDisplaySectionMessage>("msg.ui.dodisplaysection",
                    new Messages.UI.DoDisplaySectionMessage(true));

                // Undo removes the section by the id captured here, so after a redo, which creates
                // a section with a new id, this delegate still names the first id.
                var action = new GenericUndoAction(() =>
                {
                    _messenger.Publish("msg.document.doremovesection", new DoRemoveSectionMessage(new[] { section.Id }) { IsUndo = true });
                },
                () =>
                {
                    e.IsUndo = true;
                    _messenger.Publish("msg.document.doaddsection", e);
                }) { Name = "DoAddSection-2" };
                _undoManager.Push(action);
            }
        }

        /// <summary>
        /// Three modes. With e.Sections null, every section is dissolved. With WithSlides, the
        /// listed sections are deleted together with their slides. With exactly one id and no
        /// WithSlides, that section is dissolved and its slides join the section before it. Several
        /// ids without WithSlides change nothing and push no entry, though the display and
        /// selection updates at the end still run.
        /// </summary>
        private void DoRemoveSection(DoRemoveSectionMessage e)
        {
            var slides = Global.CurrentDocument.Slides;

            if (e.Sections != null)
            {
                if (e.WithSlides)
                {
                    var removedSlides = new List<Tuple<int?, SlideModel>>();

                    // Unsectioned slides belong to no section to remove.
                    var toRemove = slides.Where(i => i.Section != null && e.Sections.Contains(i.Section.Id)).ToArray();
                    foreach (var slide in toRemove)
                    {
                        // Indexes are taken before each removal and stored in reverse, as in
                        // DoRemoveSlide, so the list replayed through DoAddSlide restores the
                        // original positions.
                        removedSlides.Insert(0, new Tuple<int?, SlideModel>(slides.IndexOf(slide), slide));
                        slides.Remove(slide);
                        // Placeholders carry int.MinValue, which is never handed back to the
                        // generator.
                        if (!Equals(slide.Id, int.MinValue))
                        {
                            ModelIdGenerator.ReturnInt("slides", slide.Id);
                        }
                    }

                    // Section ids are returned in the reverse of the order e.Sections lists them.
                    foreach (var secId in e.Sections.Reverse())
                    {
                        ModelIdGenerator.ReturnInt("sections", secId);
                    }

                    var action1 = new GenericUndoAction(() =>
                    {
                        _messenger.Publish("msg.document.doaddslide", new DoAddSlideMessage(removedSlides.ToArray()));
                    },
                    () =>
                    {
                        e.IsUndo = true;
                        _messenger.Publish("msg.document.doremovesection", e);
                    }) { Name = "DoRemoveSection-1" };
                    _undoManager.Push(action1);
                }
                else if (e.Sections.Length == 1)
                {
                    int sectionId = e.Sections[0];
                    // First throws if no slide carries the section id.
                    var firstSlideInSection = slides.Where(i => i.Section != null)
                        .First(i => i.Section.Id == sectionId);

                    var sectionTitle = firstSlideInSection.Section.Title;
                    var sectionIndex = slides.IndexOf(firstSlideInSection);

                    // When the section opens the list with its placeholder, only that placeholder
                    // is removed, and undo puts the same object back at index 0.
                    if (sectionIndex == 0 && firstSlideInSection is SlideEmptyModel)
                    {
                        slides.Remove(firstSlideInSection);

                        ModelIdGenerator.ReturnInt("sections", sectionId);

                        var action = new GenericUndoAction(() =>
                        {
                            _messenger.Publish("msg.document.doaddslide", new DoAddSlideMessage(new[] { new Tuple<int?, SlideModel>(0, firstSlideInSection) }));
                        },
                            () =>
                        {
                            e.IsUndo = true;
                            _messenger.Publish("msg.document.doremovesection", e);
                        }) { Name = "DoRemoveSection-2" };
                        _undoManager.Push(action);
                    }
                    else
                    {
                        var slideIds = new List<int>();
                        // The slide just before the section's first slide decides where the slides
                        // go: its section absorbs them, or, when it has none or the section starts
                        // the list, they become unsectioned. Example: [A(s1), B(s2), C(s2)] with
                        // s2 dissolved gives [A(s1), B(s1), C(s1)].
                        var prevSection = sectionIndex > 0 ? slides[sectionIndex - 1] : null;
                        var toRemove =
                            slides.Where(i => i.Section != null && i.Section.Id == sectionId).ToArray();

                        foreach (var s in toRemove)
                        {
                            int i = slides.IndexOf(s);
                            slides.Remove(s);

                            // Placeholders of the dissolved section are removed and not put back;
                            // only real slides are reinserted and recorded for undo.
                            if (!(s is SlideEmptyModel))
                            {
                                if (prevSection == null || prevSection.Section == null)
                                {
                                    s.Section = null;
                                    s._prevSection = null;
                                }
                                else
                                {
                                    s.Section = prevSection.Section;
                                }
                                slides.Insert(i, s);
                                slideIds.Add(s.Id);
                            }
                        }

                        // Slides that joined a section drop its placeholder; undo puts it back.
                        var placeholder = slideIds.Count > 0 && prevSection != null && prevSection.Section != null
                            ? slides.FirstOrDefault(s => s.Section == prevSection.Section && s is SlideEmptyModel) : null;
                        // The index is read before the removal so undo can reinsert the
                        // placeholder where it was; for a null placeholder IndexOf gives -1 and it
                        // is not used.
                        var placeholderIndex = slides.IndexOf(placeholder);
                        if (placeholder != null)
                            slides.Remove(placeholder);

                        ModelIdGenerator.ReturnInt("sections", sectionId);

                        var action = new GenericUndoAction(() =>
                        {
                            // Undo rebuilds the section: an empty one at its old index with a
                            // placeholder when no real slide moved, otherwise around the moved
                            // slide ids. The new section gets a new id.
                            var addSectionMessage = slideIds.Count == 0
                                ? new DoAddSectionMessage(sectionIndex, sectionTitle, true)
                                : new DoAddSectionMessage(sectionTitle, slideIds.ToArray());
                            _messenger.Publish("msg.document.doaddsection", addSectionMessage);
                            if (placeholder != null)
                                Global.CurrentDocument.Slides.Insert(placeholderIndex, placeholder);
                        },
                            () =>
                        {
                            e.IsUndo = true;
                            _messenger.Publish("msg.document.doremovesection", e);
                        }) { Name = "DoRemoveSection-3" };
                        _undoManager.Push(action);
                    }
                }

                // The section display is turned off once no slide carries a section.
                if (slides.All(s => s.Section == null))
                {
                    _messenger.Publish("msg.ui.dodisplaysection",
                       new Messages.UI.DoDisplaySectionMessage(false));
                }
            }
            else
            {
                // All-sections mode. Title, first index and real slide ids of each group are saved
                // for undo before anything changes; unsectioned slides form no section.
                var sections = slides.Select(s => s.Section).Where(s => s != null).Distinct().ToArray();
                var removedSectionsAt = new List<Tuple<int, string, int[]>>();
                // Grouping uses the SlideSectionModel instance, and the null-section group is left
                // out.
                foreach (var section in slides.GroupBy(s => s.Section).Where(g => g.Key != null))
                {
                    var slideIds = section.FilterOnlyActualSlides().Select(s => s.Id).ToArray();
                    var actualSection = section.Key;
                    var indexOfSectionFirst = slides.IndexOf(slides.First(s => s.Section == actualSection));
                    var sectionName = actualSection.Title;
                    removedSectionsAt.Add(new Tuple<int, string, int[]>(indexOfSectionFirst, sectionName, slideIds));
                }

                // The loop runs over a copy because it removes and reinserts items. Placeholders
                // are removed for good, while real slides go back at their index without a
                // section.
                foreach (var slide in slides.ToArray())
                {
                    var i = slides.IndexOf(slide);
                    slides.Remove(slide);
                    if (!(slide is SlideEmptyModel))
                    {
                        slide.Section = null;
                        slide._prevSection = null;
                        slides.Insert(i, slide);
                    }
                }

                var seEmptyModels = slides.Where(s => s is SlideEmptyModel);
                foreach (var slide in seEmptyModels.ToArray())
                {
                    slides.Remove(slide);
                }

                // Ids are returned in the reverse of the order the sections first appear in the
                // list.
                foreach (var sec in sections.Reverse())
                {
                    ModelIdGenerator.ReturnInt("sections", sec.Id);
                }

                _messenger.Publish("msg.ui.dodisplaysection",
                       new Messages.UI.DoDisplaySectionMessage(false));

                // Undo recreates the sections in their original list order. Ones that had no real
                // slides come back empty at their recorded index, the rest around their recorded
                // slide ids. Each gets a new id and the recorded title.
                var action = new GenericUndoAction(() =>
                {
                    foreach (var section in removedSectionsAt)
                    {
                        DoAddSectionMessage addSM;
                        if (section.Item3.Length == 0)
                        {
                            addSM = new DoAddSectionMessage(section.Item1, section.Item2, true);
                        }
                        else
                        {
                            addSM = new DoAddSectionMessage(section.Item2, section.Item3);
                        }
                        _messenger.Publish("msg.document.doaddsection", addSM);
                    }
                },
                () =>
                {
                    e.IsUndo = true;
                    _messenger.Publish("msg.document.doremovesection", e);
                }) { Name = "DoRemoveSection-4" };
                _undoManager.Push(action);
            }

            // Selection after any removal mode: keep the globally selected slide if it is still in
            // the list, otherwise select the first real slide, or clear the selection when there
            // are none.
            var allSlides = slides.FilterOnlyActualSlides();
            if (allSlides.Count() != 0)
            {
                if (Global.CurrentDocument.Slides.Contains(Global.SelectedSlide))
                {
                    _messenger.Publish<Messages.UI.DoSelectSlideMessage>("msg.ui.doselectslide",
                        new Messages.UI.DoSelectSlideMessage(new[] { Global.SelectedSlide.Id }));
                }
                else
                {
                    _messenger.Publish<Messages.UI.DoSelectSlideMessage>("msg.ui.doselectslide",
                        new Messages.UI.DoSelectSlideMessage(new[] { allSlides.First().Id }));
                }
            }
            else
            {
                _messenger.Publish<Messages.UI.DoSelectSlideMessage>("msg.ui.doselectslide",
                        new Messages.UI.DoSelectSlideMessage(null));
            }
        }

        private void DoRenameSection(DoRenameSectionMessage e)
        {
            var slides = Global.CurrentDocument.Slides;

            // The section is found through the slides that use it; First throws when no slide
            // carries e.SectionId.
            var section = slides.Where(s => s.Section != null).Select(s => s.Section).First(s => s.Id == e.SectionId);
            section.Title = e.To;

            var action = new GenericUndoAction(() =>
            {
                // Undo renames back by passing e.To and e.From in swapped positions to the same
                // message constructor, with IsUndo set.
                _messenger.Publish("msg.document.dorenamesection", new DoRenameSectionMessage(e.SectionId, e.To, e.From) { IsUndo = true });
            },
            () =>
            {
                e.IsUndo = true;
                _messenger.Publish("msg.document.dorenamesection", e);
            }) { Name = "DoRenameSection" };
            _undoManager.Push(action);
        }

        /// <summary>
        /// Takes the slide's current image path as the value undo restores and e.ImagePath as the
        /// value redo applies. When the handler runs it changes neither path nor drawings. It
        /// selects the slide and pushes the entry. Both delegates look the slide up by id when they
        /// run.
        /// </summary>
        private void DoChangeImage(DoChangeImageMessage e)
        {
            var slideId = e.SlideId;
            var slide = Global.CurrentDocument.Slides.First(s => s.Id == slideId);

            var oldPath = slide.Image.Path;
            var newPath = e.ImagePath;
            _messenger.Publish<Messages.UI.DoSelectSlideMessage>("msg.ui.doselectslide",
                new Messages.UI.DoSelectSlideMessage(new[] { slide.Id }));
            GenericUndoAction action;
            // A null new path means the image was cleared. Redo clears the drawings as well, and
            // undo adds back the drawings captured here, after any the slide has by then.
            if (e.ImagePath == null)
            {
                var oldDrawings = slide.Drawings.ToArray();
                action = new GenericUndoAction(() =>
                {
                    var s = Global.CurrentDocument.Slides.First(i => i.Id == slideId);
                    s.Image.Path = oldPath;
                    s.Drawings.AddRange(oldDrawings);
                    _messenger.Publish<Messages.UI.DoSelectSlideMessage>("msg.ui.doselectslide",
                       new Messages.UI.DoSelectSlideMessage(new[] { s.Id }));
                    _messenger.Publish<Messages.UI.SlideImageChangedMessage>(
                       "msg.ui.slideimagechanged",
                       new Messages.UI.SlideImageChangedMessage());
                },
                () =>
                {
                    var s = Global.CurrentDocument.Slides.First(i => i.Id == slideId);
                    s.Image.Path = newPath;
                    s.Drawings.Clear();
                    _messenger.Publish<Messages.UI.DoSelectSlideMessage>("msg.ui.doselectslide",
                       new Messages.UI.DoSelectSlideMessage(new[] { s.Id }));
                    _messenger.Publish<Messages.UI.SlideImageChangedMessage>(
                       "msg.ui.slideimagechanged",
                       new Messages.UI.SlideImageChangedMessage());
                }) { Name = "DoChangeImage-1" };
            }
            else
            {
                action = new GenericUndoAction(() =>
                {
                    var s = Global.CurrentDocument.Slides.First(i => i.Id == slideId);
                    s.Image.Path = oldPath;
                    _messenger.Publish<Messages.UI.DoSelectSlideMessage>("msg.ui.doselectslide",
                       new Messages.UI.DoSelectSlideMessage(new[] { s.Id }));
                    _messenger.Publish<Messages.UI.SlideImageChangedMessage>(
                       "msg.ui.slideimagechanged",
                       new Messages.UI.SlideImageChangedMessage());
                },
                () =>
                {
                    var s = Global.CurrentDocument.Slides.First(i => i.Id == slideId);
                    s.Image.Path = newPath;
                    _messenger.Publish<Messages.UI.DoSelectSlideMessage>("msg.ui.doselectslide",
                       new Messages.UI.DoSelectSlideMessage(new[] { s.Id }));
                    _messenger.Publish<Messages.UI.SlideImageChangedMessage>(
                       "msg.ui.slideimagechanged",
                       new Messages.UI.SlideImageChangedMessage());
                })
                { Name = "DoChangeImage-2" };
            }
            _undoManager.Push(action);
        }

        /// <summary>
        /// Works on Global.SelectedSlide, not on a slide named by the message. The rectangle is
        /// clamped to the image. Example: for an 800×600 image, (-10, 20, 900, 700) becomes (0, 20,
        /// 800, 580).
        /// </summary>
        private void DoCrop(PD.Core.Messages.Document.DoCropMessage e)
        {
            var slideId = Global.SelectedSlide.Id;
            var slide = Global.SelectedSlide;
            Rect rect = e.Rect;
            BitmapSource bitmap = PD.Core.BaseImageOperations.BitmapSourceFileProvider.LoadImage(slide.Image.Path);

            if (rect.X < 0) rect.X = 0;
            if (rect.Y < 0) rect.Y = 0;
            double dx = bitmap.Width - rect.X;
            double dy = bitmap.Height - rect.Y;
            if (rect.Width > dx) rect.Width = dx;
            if (rect.Height > dy) rect.Height = dy;

            // The double values are truncated to int here, so an X of 10.7 crops from 10.
            bitmap = new CroppedBitmap(bitmap, new Int32Rect((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height));

            // The crop is written to a new temp png and the original file is not touched, so undo
            // only has to point the slide back at oldPath.
            var path = _gsettings.GenerateTempFileName("", "png");
            PD.Core.BaseImageOperations.BitmapSourceFileProvider.SaveImage(path, bitmap);
            var oldPath = slide.Image.Path;
            slide.Image.Path = path;
            // The shift uses the clamped rectangle the image was cropped from. A crop starting at
            // (50, 30) moves drawings by (-50, -30).
            var offset = new Point(-rect.X, -rect.Y);
            _messenger.Publish<PD.Core.Messages.Drawings.DoRepositionDrawingsMessage>(
                "msg.drawings.dorepositiondrawings",
                new PD.Core.Messages.Drawings.DoRepositionDrawingsMessage(offset));

            _messenger.Publish<Messages.UI.DoSelectSlideMessage>(
                "msg.ui.doselectslide", new Messages.UI.DoSelectSlideMessage(new[] { slide.Id }));

            var action = new GenericUndoAction(() =>
            {
                var s = Global.CurrentDocument.Slides.First(i => i.Id == slideId);
                s.Image.Path = oldPath;
                _messenger.Publish<Messages.UI.DoSelectSlideMessage>(
                    "msg.ui.doselectslide", new Messages.UI.DoSelectSlideMessage(new[] { s.Id }));
                _messenger.Publish<Messages.UI.SlideImageChangedMessage>(
                       "msg.ui.slideimagechanged",
                       new Messages.UI.SlideImageChangedMessage());
                // Undo moves the drawings by (+X, +Y), the reverse of the offset applied for the
                // crop, and redo applies the same offset again.
                _messenger.Publish<PD.Core.Messages.Drawings.DoRepositionDrawingsMessage>(
                    "msg.drawings.dorepositiondrawings",
                    new PD.Core.Messages.Drawings.DoRepositionDrawingsMessage(new Point(rect.X, rect.Y)));
            },
            () =>
            {
                var s = Global.CurrentDocument.Slides.First(i => i.Id == slideId);
                s.Image.Path = path;
                _messenger.Publish<Messages.UI.DoSelectSlideMessage>(
                    "msg.ui.doselectslide", new Messages.UI.DoSelectSlideMessage(new[] { s.Id }));
                _messenger.Publish<Messages.UI.SlideImageChangedMessage>(
                       "msg.ui.slideimagechanged",
                       new Messages.UI.SlideImageChangedMessage());
               _messenger.Publish<PD.Core.Messages.Drawings.DoRepositionDrawingsMessage>(
                    "msg.drawings.dorepositiondrawings",
                    new PD.Core.Messages.Drawings.DoRepositionDrawingsMessage(offset));
            }) { Name = "DoCrop" };
            _undoManager.Push(action);
        }

        /// <summary>
        /// Pushes an entry for a drawing on the selected slide; the handler does not add e.Graphics
        /// itself. Undo removes it from the slide. Redo adds it back selected, at index 0 when
        /// ToBottom is set and at the end otherwise. Both publish DrawingsChangedMessage on the
        /// drawingsremoved topic.
        /// </summary>
        private void DoDraw(PD.Core.Messages.Document.DoDrawMessage e)
        {
            var slideId = Global.SelectedSlide.Id;

            var action = new GenericUndoAction(() =>
            {
                var slide = Global.CurrentDocument.Slides.First(s => s.Id == slideId);
                _messenger.Publish<Messages.UI.DoSelectSlideMessage>("msg.ui.doselectslide",
                    new Messages.UI.DoSelectSlideMessage(new[] { slide.Id }));
                slide.Drawings.Remove(e.Graphics);
                _messenger.Publish<PD.Core.Messages.Drawings.DrawingsChangedMessage>(
                    "msg.drawings.drawingsremoved", new PD.Core.Messages.Drawings.DrawingsChangedMessage(slideId));
            },
            () =>
            {
                e.Graphics.IsSelected = true;
                var slide = Global.CurrentDocument.Slides.First(s => s.Id == slideId);
                _messenger.Publish<Messages.UI.DoSelectSlideMessage>("msg.ui.doselectslide",
                    new Messages.UI.DoSelectSlideMessage(new[] { slide.Id }));

                if(e.ToBottom)
                    slide.Drawings.Insert(0, e.Graphics);
                else
                    slide.Drawings.Add(e.Graphics);

                _messenger.Publish<PD.Core.Messages.Drawings.DrawingsChangedMessage>(
                    "msg.drawings.drawingsremoved", new PD.Core.Messages.Drawings.DrawingsChangedMessage(slideId));
            }) { Name = "DoDraw" };
            _undoManager.Push(action);
        }

        private void DoRemoveDrawings(PD.Core.Messages.Document.DoRemoveDrawingsMessage e)
        {
            var slideId = Global.SelectedSlide.Id;
            var drawingsId = e.Graphics.Select(g => g.Id).ToArray();

            // Drawings are removed in the reverse of the order e.Graphics lists them, and their
            // ids are kept so redo can find them again.
            Global.SelectedSlide.Drawings.RemoveRange(e.Graphics.Reverse());

            _messenger.Publish<PD.Core.Messages.Drawings.DrawingsChangedMessage>(
                "msg.drawings.drawingsremoved", new PD.Core.Messages.Drawings.DrawingsChangedMessage(slideId));

            var action = new GenericUndoAction(() =>
            {
                var slide = Global.CurrentDocument.Slides.First(s => s.Id == slideId);
                _messenger.Publish<Messages.UI.DoSelectSlideMessage>("msg.ui.doselectslide",
                    new Messages.UI.DoSelectSlideMessage(new[] { slide.Id }));
                // Undo does not restore the old positions. Every drawing comes back selected,
                // GraphicsBlur ones at index 0 and all others at the end, in e.Graphics order.
                e.Graphics.ForEach(g => g.IsSelected = true);
                foreach (var g in e.Graphics)
                {
                    if (g is GraphicsBlur)
                        slide.Drawings.Insert(0, g);
                    else
                        slide.Drawings.Add(g);
                }

                _messenger.Publish<PD.Core.Messages.Drawings.DrawingsChangedMessage>(
                    "msg.drawings.drawingsremoved", new PD.Core.Messages.Drawings.DrawingsChangedMessage(slideId));
            },
            () =>
            {
                var slide = Global.CurrentDocument.Slides.First(s => s.Id == slideId);
                var drawings = slide.Drawings.Where(d => drawingsId.Contains(d.Id)).ToArray();
                _messenger.Publish<Messages.UI.DoSelectSlideMessage>("msg.ui.doselectslide",
                    new Messages.UI.DoSelectSlideMessage(new[] { slide.Id }));
                slide.Drawings.RemoveRange(drawings.Reverse());

                _messenger.Publish<PD.Core.Messages.Drawings.DrawingsChangedMessage>(
                    "msg.drawings.drawingsremoved", new PD.Core.Messages.Drawings.DrawingsChangedMessage(slideId));
            })
            { Name = "DoRemoveDrawings" };
            _undoManager.Push(action);
        }

        /// <summary>
        /// Pushes an entry for a move the handler does not perform itself. Each entry in e.Slides
        /// gives a slide id, its previous and new section ids and its original and new indexes.
        /// Undo takes the slides out of their new places and reinserts them at OriginalIndex in the
        /// previous section. Redo does the reverse with NewIndex and the new section.
        /// </summary>
        private void SlideMoved(SlideMovedMessage e)
        {
            var action = new GenericUndoAction(() =>
            {
                var slides = Global.CurrentDocument.Slides;
                var sections =
                    slides.Where(s => s.Section != null).Select(s => s.Section).Distinct().ToArray();
                var slidesMoved =
                    e.Slides.Select(
                        s => new Tuple<SlideModel, SlideSectionModel>(
                            slides.First(slide => slide.Id == s.SlideId),
                            s.NewSectionId.HasValue ? sections.First(sec => sec.Id == s.NewSectionId) : null))
                        .ToArray();
                var slidesMovedOriginaly = e.Slides.Select(
                        s => new Tuple<SlideModel, SlideSectionModel, int>(
                            slides.First(slide => slide.Id == s.SlideId),
                            s.PreviousSectionId.HasValue ? sections.First(sec => sec.Id == s.PreviousSectionId) : null,
                            s.OriginalIndex))
                        .ToArray();
                RemoveSlidesFromSource(slidesMoved, slides);
                AddSlidesToSourceOnUndo(slidesMovedOriginaly, slides);
                _messenger.Publish<Messages.UI.DoSelectSlideMessage>("msg.ui.doselectslide",
                    new Messages.UI.DoSelectSlideMessage(e.Slides.Select(v => v.Slide.Id).ToArray()));
            },
            () =>
            {
                var slides = Global.CurrentDocument.Slides;
                var sections =
                    slides.Where(s => s.Section != null).Select(s => s.Section).Distinct().ToArray();
                var slidesMoved =
                    e.Slides.Select(
                        s => new Tuple<SlideModel, SlideSectionModel>(
                            slides.First(slide => slide.Id == s.SlideId),
                            s.PreviousSectionId.HasValue ? sections.First(sec => sec.Id == s.PreviousSectionId) : null))
                        .ToArray();
                var slidesAtNewPosition = e.Slides.Select(
                        s => new Tuple<SlideModel, SlideSectionModel, int>(
                            slides.First(slide => slide.Id == s.SlideId),
                            s.NewSectionId.HasValue ? sections.First(sec => sec.Id == s.NewSectionId) : null,
                            s.NewIndex))
                        .ToArray();
                RemoveSlidesFromSource(slidesMoved, slides);
                AddSlidesToSourceOnRedo(slidesAtNewPosition, slides);
                _messenger.Publish<Messages.UI.DoSelectSlideMessage>("msg.ui.doselectslide",
                    new Messages.UI.DoSelectSlideMessage(e.Slides.Select(v => v.Slide.Id).ToArray()));
            }) { Name = "SlideMoved" };
            _undoManager.Push(action);
        }

        /// <summary>
        /// Slides are removed per group, grouped by the section in Item2, while the lowest index
        /// the group held is tracked. If the first slide's section has nothing left in the list, a
        /// placeholder goes in at that index. Example: a section with slides at 4 and 6 only gets a
        /// placeholder at 4. A slide not in the list gives -1 and no placeholder.
        /// </summary>
        private static void RemoveSlidesFromSource(
            Tuple<SlideModel, SlideSectionModel>[] movedslides,
            ObservableCollection<SlideModel> source)
        {
            foreach (var grp in movedslides.GroupBy(s => s.Item2))
            {
                var first = grp.First().Item1;
                var indexOfOrigin = source.IndexOf(first);
                foreach (var slide in grp.Select(g1 => g1.Item1))
                {
                    indexOfOrigin = Math.Min(indexOfOrigin, source.IndexOf(slide));
                    source.Remove(slide);
                }
                if (indexOfOrigin != -1)
                {
                    var remains = source.Count(i => i.Section == first.Section);
                    if (remains == 0)
                    {
                        source.Insert(indexOfOrigin, new SlideEmptyModel { Section = first.Section });
                    }
                }
            }
        }

        /// <summary>
        /// Each slide gets its target section and is inserted at its index in array order, so each
        /// index is read against the list as the earlier inserts left it. Placeholders of that
        /// section are then removed.
        /// </summary>
        private static void AddSlidesToSourceOnUndo(
            Tuple<SlideModel, SlideSectionModel, int>[] movedslides,
            ObservableCollection<SlideModel> source)
        {
            foreach (var slide in movedslides)
            {
                var section = slide.Item1.Section = slide.Item2;
                source.Insert(slide.Item3, slide.Item1);

                var seEmptyModels = source.Where(s => s.Section == section && s is SlideEmptyModel).ToArray();
                foreach (var placeholder in seEmptyModels)
                {
                    source.Remove(placeholder);
                }
            }
        }

        /// <summary>
        /// Same steps as AddSlidesToSourceOnUndo. An exception, such as the out-of-range error
        /// Insert throws for an index past the end, is written to debug output and rethrown.
        /// </summary>
        private static void AddSlidesToSourceOnRedo(
            Tuple<SlideModel, SlideSectionModel, int>[] movedslides,
            ObservableCollection<SlideModel> source)
        {
            try
            {
                foreach (var slide in movedslides)
                {
                    var section = slide.Item1.Section = slide.Item2;
                    source.Insert(slide.Item3, slide.Item1);

                    var seEmptyModels = source.Where(s => s.Section == section && s is SlideEmptyModel).ToArray();
                    foreach (var s in seEmptyModels)
                    {
                        source.Remove(s);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// The drawings are already moved when this runs, so the handler only marks the document
        /// dirty and records the deltas. Example: Dx 15 and Dy -5 make undo move the drawings by
        /// (-15, 5) and redo by (15, -5). Only drawings whose id is in e.DrawingIds are moved.
        /// </summary>
        private void DrawingsMoved(PD.Core.Messages.Document.DrawingsMovedMessage e)
        {
            var slideId = Global.SelectedSlide.Id;
            Global.CurrentDocument.IsDirty = true;
            var action = new GenericUndoAction(() =>
            {
                var slide = Global.CurrentDocument.Slides.First(s => s.Id == slideId);
                var movedDrawings = slide.Drawings.Where(d => e.DrawingIds.Contains(d.Id));
                foreach (var drawing in movedDrawings)
                {
                    drawing.Move(-e.Dx, -e.Dy);
                }
                _messenger.Publish<Messages.UI.DoSelectSlideMessage>("msg.ui.doselectslide",
                    new Messages.UI.DoSelectSlideMessage(new[] { slideId }));
            },
            () =>
            {
                var slide = Global.CurrentDocument.Slides.First(s => s.Id == slideId);
                var movedDrawings = slide.Drawings.Where(d => e.DrawingIds.Contains(d.Id));
                foreach (var drawing in movedDrawings)
                {
                    drawing.Move(e.Dx, e.Dy);
                }
                _messenger.Publish<Messages.UI.DoSelectSlideMessage>("msg.ui.doselectslide",
                    new Messages.UI.DoSelectSlideMessage(new[] { slideId }));
            }) { Name = "DrawingsMoved" };
            _undoManager.Push(action);
        }

        private void DoDrawingsArrange(PD.Core.Messages.Document.DoDrawingsArrangeMessage e)
        {
            var slideId = Global.SelectedSlide.Id;
            var slide = Global.SelectedSlide;
            if (e.Action == PD.Core.Messages.Document.DoDrawingsArrangeMessage.ArrangeAction.BringToFront ||
                e.Action == PD.Core.Messages.Document.DoDrawingsArrangeMessage.ArrangeAction.SendToBack)
            {
                // Every drawing's index is recorded before anything moves. Add throws if
                // e.DrawingIds holds the same id twice.
                var indexesBefore = new Dictionary<int, int>();
                foreach (var drawingId in e.DrawingIds)
                {
                    var drawing = slide.Drawings.First(d => d.Id == drawingId);
                    indexesBefore.Add(drawingId, slide.Drawings.IndexOf(drawing));
                }

                //make action
                if (e.Action == PD.Core.Messages.Document.DoDrawingsArrangeMessage.ArrangeAction.BringToFront)
                {
                    foreach (var drawingId in e.DrawingIds)
                    {
                        // Moving each id to the end in list order leaves the last id on top.
                        slide.Drawings.MoveToEnd(i => i.Id == drawingId);
                    }
                }
                else if (e.Action == PD.Core.Messages.Document.DoDrawingsArrangeMessage.ArrangeAction.SendToBack)
                {
                    // Drawings that implement IShapeSupport with ArrangeSupport false stay below
                    // everything. The target index is one above the highest of them, or 0 when
                    // there are none. Example: fixed drawings at 0 and 1 give index 2. With ids
                    // [a, b], b moves to 2, then a moves to 2, so a ends at 2 and b at 3.
                    var indexes = slide.Drawings.OfType<IShapeSupport>()
                        .Where(d => !d.ArrangeSupport)
                        .Select(d => slide.Drawings.IndexOf((GraphicsBase)d)).ToArray();
                    int index = indexes.Length > 0 ? indexes.Max() + 1 : 0;
                    foreach (var drawingId in e.DrawingIds.Reverse())
                    {
                        slide.Drawings.Move(i => i.Id == drawingId, index);
                    }
                }
                _messenger.Publish<Messages.UI.DoSelectSlideMessage>("msg.ui.doselectslide",
                    new Messages.UI.DoSelectSlideMessage(new[] { slideId }));

                var action = new GenericUndoAction(() =>
                {
                    var s = Global.CurrentDocument.Slides.First(i => i.Id == slideId);
                    // Undo moves each drawing back to its recorded index in ascending order of
                    // those indexes.
                    foreach (var config in indexesBefore.OrderBy(d => d.Value))
                    {
                        s.Drawings.Move(d1 => d1.Id == config.Key, config.Value);
                    }
                    _messenger.Publish<Messages.UI.DoSelectSlideMessage>("msg.ui.doselectslide",
                        new Messages.UI.DoSelectSlideMessage(new[] { slideId }));
                },
                () =>
                {
                    // Redo republishes e with IsUndo set, which records fresh indexes and pushes a
                    // new entry.
                    e.IsUndo = true;
                    _messenger.Publish("msg.drawings.dodrawingsarrange", e);
                }) { Name = "DoDrawingsArrange" };
                _undoManager.Push(action);
            }
            else
            {
                // Only BringToFront and SendToBack are handled; any other action throws.
                throw new InvalidOperationException("Unsupported arrange action " + e.Action);
            }
        }

        private void DoImportImages(DoImportImagesMessage e)
        {
            // A null or empty e.Images makes PickImages fill the list, and if it is still empty
            // nothing happens and no entry is pushed.
            var images = new List<string>(e.Images ?? new string[0]);
            var slides = Global.CurrentDocument.Slides;

            if (images.Count == 0)
            {
                PickImages(images);

                if (images.Count == 0)
                    return;
            }

            //group
            var section = e.Section;
            if (section != null)
            {
                var sec =
                    slides.Where(s => s.Section != null).Select(s => s.Section).FirstOrDefault(
                        s => s.Id == section.Id);
                if (sec != null)
                    section = sec;
                else
                    section.Id = ModelIdGenerator.GetInt("sections");
            }
            //group

            int index = e.Index ?? slides.Count;

            // Slides are inserted one after another from index, so three images at index 2 land at
            // 2, 3 and 4, each with its own new id.
            var added = new List<SlideModel>();

            foreach (var imagePath in images)
            {
                var model = new SlideModel { Section = section, Image = { Path = imagePath } };
                model.Id = ModelIdGenerator.GetInt("slides");
                model.EnableDrawingsVersioning();
                slides.Insert(index++, model);
                added.Add(model);
            }

            // Once the section holds real slides its placeholders are removed, as in
            // DoCreateSlide.
            var toBeDel = slides.Where(s => s.Section == section && s is SlideEmptyModel).ToArray();

            foreach (var s in toBeDel)
                slides.Remove(s);

            _messenger.Publish<Messages.UI.DoSelectSlideMessage>("msg.ui.doselectslide",
                new Messages.UI.DoSelectSlideMessage(added.Select(s => s.Id).ToArray()));

            // Undo removes the imported slides by the ids they got here. Redo writes the chosen
            // paths back into e.Images before republishing, so the replay does not ask for images
            // again.
            var action = new GenericUndoAction(() =>
            {
                _messenger.Publish("msg.document.doremoveslide", new DoRemoveSlideMessage(added.Select(s => s.Id).ToArray(), false) { IsUndo = true });
            },
            () =>
            {
                e.IsUndo = true;
                e.Images = images.ToArray();
                _messenger.Publish("msg.document.doimportimages", e);
            }) { Name = "DoImportImages" };
            _undoManager.Push(action);
        }
    }
}
