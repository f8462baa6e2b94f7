using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using PD.Core.UndoManager;
using ProcessDocumentor.Metro.Helpers;
using static ProcessDocumentor.Metro.Messages.Document;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;

namespace ProcessDocumentor.Metro
{
    public partial class DocumentMessageListener
    {
        private void DoSectionMoveUp(DoSectionMoveUpMessage e)
        {
            if (!SwapSectionBlock(e.SectionId, true))
                return;

            var action = new GenericUndoAction(() =>
            {
                _messenger.Publish("msg.document.dosectionmovedown", new DoSectionMoveDownMessage(e.SectionId) { IsUndo = true });
            },
            () =>
            {
                e.IsUndo = true;
                _messenger.Publish("msg.document.dosectionmoveup", e);
            }) { Name = "DoSectionMoveUp" };
            _undoManager.Push(action);
        }

        private void DoSectionMoveDown(DoSectionMoveDownMessage e)
        {
            if (!SwapSectionBlock(e.SectionId, false))
                return;

            var action = new GenericUndoAction(() =>
            {
                _messenger.Publish("msg.document.dosectionmoveup", new DoSectionMoveUpMessage(e.SectionId) { IsUndo = true });
            },
            () =>
            {
                e.IsUndo = true;
                _messenger.Publish("msg.document.dosectionmovedown", e);
            }) { Name = "DoSectionMoveDown" };
            _undoManager.Push(action);
        }

        /// <summary>
        /// Swaps the section's run of items (its placeholder included) with the run just before
        /// (up) or after it, then selects as the other section handlers do. False when the section
        /// is missing or already first / last.
        /// </summary>
        private bool SwapSectionBlock(int sectionId, bool up)
        {
            var slides = Global.CurrentDocument.Slides;
            var first = slides.FirstOrDefault(s => s.Section != null && s.Section.Id == sectionId);
            if (first == null)
                return false;

            int start = slides.IndexOf(first);
            int end = start;
            while (end + 1 < slides.Count && slides[end + 1].Section == first.Section)
                end++;

            // The upper run [top..middle - 1] and the lower run [middle..bottom] change places.
            int top, middle, bottom;
            if (up)
            {
                if (start == 0)
                    return false;
                top = start - 1;
                while (top > 0 && slides[top - 1].Section == slides[start - 1].Section)
                    top--;
                middle = start;
                bottom = end;
            }
            else
            {
                if (end == slides.Count - 1)
                    return false;
                bottom = end + 1;
                while (bottom + 1 < slides.Count && slides[bottom + 1].Section == slides[end + 1].Section)
                    bottom++;
                top = start;
                middle = end + 1;
            }

            // The whole lower run is taken out before it is reinserted above the upper run: a grouped
            // view places a section by document order only when its group first appears.
            var run = Enumerable.Range(middle, bottom - middle + 1).Select(i => slides[i]).ToArray();
            foreach (var s in run)
                slides.Remove(s);
            for (int i = 0; i < run.Length; i++)
                slides.Insert(top + i, run[i]);

            var allSlides = slides.FilterOnlyActualSlides().ToArray();
            if (allSlides.Length == 0)
                _messenger.Publish("msg.ui.doselectslide", new Messages.UI.DoSelectSlideMessage(null));
            else
                _messenger.Publish("msg.ui.doselectslide", new Messages.UI.DoSelectSlideMessage(new[] {
                    slides.Contains(Global.SelectedSlide) ? Global.SelectedSlide.Id : allSlides[0].Id }));
            return true;
        }

        /// <summary>
        /// The confirmation of DoRemoveSlide, kept apart so the handler itself names no WPF type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ConfirmRemoveSlides(int slidesCount)
        {
            var mbr = MessageBox.Show(String.Format(Properties.Resources.SlidesExplorerViewModel_DoDeleteSlide_sure_delete_0_selected_slides, slidesCount),
                "StepShot", MessageBoxButton.YesNo);
            return mbr != MessageBoxResult.No;
        }

        /// <summary>
        /// The file dialog of DoImportImages: each picked PNG is copied to a temp file.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PickImages(List<string> images)
        {
            var ofd = new OpenFileDialog
            {
                Multiselect = true,
                Filter = "Images (*.PNG)|*.PNG",
                Title = "Import images..."
            };

            if (ofd.ShowDialog() == true)
            {
                foreach (var file in ofd.FileNames)
                {
                    var imagePath = _settings.Get<PD.Core.PDSettings.AppSettings.General>().GenerateTempFileName("", "png");
                    File.Copy(file, imagePath);
                    images.Add(imagePath);
                }
            }
        }
    }
}
