/*
 * Backs the slide list control by turning clicks into document messages. The menu builders return
 * menu items bound to named commands, with the click context as their argument. Each command
 * handler reads that context and the control's items to work out a section and an index, then
 * publishes a message through the messenger under a string topic. The builders set IsEnable on the
 * shared command objects, so the enable state left by one menu carries into the next. Initialize
 * must run before any menu is built, because it registers the commands. It also subscribes to the
 * UI messages that select slides and toggle grouping by section.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

using Bobasoft;
using Bobasoft.Presentation;
using Bobasoft.Presentation.MVVM;

using PD.Core.Messaging;
using PD.Core.UI;

using ProcessDocumentor.Metro.Behaviors;
using ProcessDocumentor.Metro.Models;


namespace ProcessDocumentor.Metro.Controls
{
    // Slides list box model class.
    public class SlideListBoxModel : ModelBase
    {
        #region Public Constants

        /// <summary>
        /// Keys into Commands, used both when registering the handlers and when building the menus.
        /// </summary>
        public const string CommandNewSlide = "slide.new";

        public const string CommandNewEmptySlide = "slide.newempty";

        public const string CommandDuplicateSlide = "slide.duplicate";

        public const string CommandDeleteSlide = "slide.delete";

        public const string CommandAddSection = "section.add";

        public const string CommandRenameSection = "section.rename";

        public const string CommandRemoveSection = "section.remove";

        public const string CommandRemoveSectionAndSlides = "section.remove+slides";

        public const string CommandRemoveAllSections = "section.removeall";

        public const string CommandSectionMoveUp = "section.moveup";

        public const string CommandSectionMoveDown = "section.movedown";

        public const string CommandImportImages = "section.importimages";

        #endregion

        #region Private Fields

        /// <summary>
        /// Stays null in design mode because the constructor returns early, which is why Initialize
        /// checks it before subscribing.
        /// </summary>
        private IMessenger _messenger;

        #endregion

        #region Constructor

        public SlideListBoxModel()
        {
            if (ClientEnvironment.IsInDesignMode)
                return;
            _messenger = IoC.Resolve<IMessenger>();
        }

        #endregion

        #region Protected Internal Properties

        /// <summary>
        /// Must be set before any handler runs, since ItemsSource, selection and grouping all go
        /// through it.
        /// </summary>
        protected internal SlideListBox Control { get; set; }
        /// <summary>
        /// The "as" cast yields null when the source is not an IList&lt;SlideModel&gt;.
        /// </summary>
        protected IList<SlideModel> ItemsSource { get { return Helper.GetItemsSource(Control) as IList<SlideModel>; } }

        #endregion

        #region Model Overrides

        protected override void Initialize()
        {
            // Initialize model commands.
            this.InitializeCommands();

            if (_messenger != null)
            {
                _messenger.Subscribe<Messages.UI.DoSelectSlideMessage>(this, "msg.ui.doselectslide", this.DoSelectSlide);
                _messenger.Subscribe<Messages.UI.DoDisplaySectionMessage>(this, "msg.ui.dodisplaysection", DoDisplaySection);
            }
        }

        #endregion

        #region Protected Internal Methods

        protected internal MenuItemModel[] BuildItemContextMenu(SlideClickContext clickContext)
        {
            // Counts the distinct sections in the selection. Slides from sections A and B give 2,
            // which disables Add Section, while an empty selection gives 0 and enables it.
            int secCount = clickContext.Selected.GroupBy(s => s.Section).Count();
            Commands[CommandAddSection].IsEnable = secCount <= 1;

            return new[] {
                new MenuItemModel() { Header = "New Slide", Command = Commands[CommandNewSlide], Argument = clickContext },
                new MenuItemModel() { Header = "New Slide (empty)", Command = Commands[CommandNewEmptySlide], Argument = clickContext },
                new MenuItemModel() { Header = "Duplicate Slide", Command = Commands[CommandDuplicateSlide], Argument = clickContext },
                new MenuItemModel() { Header = "Delete Slide(s)", Command = Commands[CommandDeleteSlide], Argument = clickContext, InputGestureText = "Del" },
                new MenuItemModel() { Header = "-" },
                new MenuItemModel() { Header = "Add Section", Command = Commands[CommandAddSection], Argument = clickContext },
            };
        }

        protected internal MenuItemModel[] BuildMiddleContextMenu(SlideClickContext clickContext)
        {
            // The item menu may have disabled Add Section for a selection across sections.
            Commands[CommandAddSection].IsEnable = true;

            return new[] {
                new MenuItemModel() { Header = "New Slide", Command = Commands[CommandNewSlide], Argument = clickContext },
                new MenuItemModel() { Header = "New Slide (empty)", Command = Commands[CommandNewEmptySlide], Argument = clickContext },
                new MenuItemModel() { Header = "Add Section", Command = Commands[CommandAddSection], Argument = clickContext },
                new MenuItemModel() { Header = "-" },
                new MenuItemModel() { Header = "Import images...", Command = Commands[CommandImportImages], Argument = clickContext },
            };
        }

        protected internal MenuItemModel[] BuildHeaderContextMenu(SlideClickContext clickContext)
        {
            var ctx = clickContext as SlideSectionClickContext;
            // Finds the clicked section's first and last slides in the list, to tell whether the
            // section starts or ends it. For example, with five items and the section at indices 3
            // to 4, isFirst is false and isLast is true, so Move Up is enabled and Move Down
            // disabled.
            var first = ItemsSource.FirstOrDefault(i => i.Section == ctx.ClosestSection);
            var firstIdx = ItemsSource.IndexOf(first);
            var last = ItemsSource.LastOrDefault(i => i.Section == ctx.ClosestSection);
            var lastIdx = ItemsSource.IndexOf(last);
            bool isFirst = firstIdx == 0;
            bool isLast = lastIdx == ItemsSource.Count - 1;
            // The section counts as empty when its first item is a SlideEmptyModel.
            bool isEmpty = ItemsSource.First(s => s.Section == ctx.ClosestSection) is SlideEmptyModel;

            // Removing a section is blocked only when it starts the list, unless that section is
            // empty.
            Commands[CommandRemoveSection].IsEnable = !isFirst || isEmpty;
            Commands[CommandSectionMoveUp].IsEnable = !isFirst;
            Commands[CommandSectionMoveDown].IsEnable = !isLast;

            return new[] {
                new MenuItemModel() { Header = "Rename Section...", Command = Commands[CommandRenameSection], Argument = clickContext },
                new MenuItemModel() { Header = "Remove Section", Command = Commands[CommandRemoveSection], Argument = clickContext },
                new MenuItemModel() { Header = "Remove Section & Slides", Command = Commands[CommandRemoveSectionAndSlides], Argument = clickContext },
                new MenuItemModel() { Header = "Remove All Sections", Command = Commands[CommandRemoveAllSections], Argument = clickContext },
                new MenuItemModel() { Header = "-" },
                new MenuItemModel() { Header = "Move Up", Command = Commands[CommandSectionMoveUp], Argument = clickContext },
                new MenuItemModel() { Header = "Move Down", Command = Commands[CommandSectionMoveDown], Argument = clickContext },
            };
        }

        /// <summary>
        /// Touches no enable state, so Add Section keeps whatever the last item or middle menu set.
        /// </summary>
        protected internal MenuItemModel[] BuildGlobalContextMenu(SlideClickContext clickContext)
        {
            return new[] {
                new MenuItemModel() { Header = "New Slide", Command = Commands[CommandNewSlide], Argument = clickContext },
                new MenuItemModel() { Header = "New Slide (empty)", Command = Commands[CommandNewEmptySlide], Argument = clickContext },
                new MenuItemModel() { Header = "-" },
                new MenuItemModel() { Header = "Add Section", Command = Commands[CommandAddSection], Argument = clickContext }
            };
        }

        #endregion

        #region Commands

        private void InitializeCommands()
        {
            this.AddCommand<SlideClickContext>(CommandNewSlide, this.DoNewSlide);
            this.AddCommand<SlideClickContext>(CommandNewEmptySlide, this.DoNewEmptySlide);
            this.AddCommand<SlideClickContext>(CommandDuplicateSlide, this.DoDuplicateSlide);
            this.AddCommand<SlideClickContext>(CommandDeleteSlide, this.DoDeleteSlide);
            this.AddCommand<SlideClickContext>(CommandAddSection, this.DoAddSection);
            this.AddCommand<SlideClickContext>(CommandRenameSection, this.DoRenameSection);
            this.AddCommand<SlideClickContext>(CommandRemoveSection, this.DoRemoveSection);
            this.AddCommand<SlideClickContext>(CommandRemoveSectionAndSlides, this.DoRemoveSectionAndSlides);
            this.AddCommand<SlideClickContext>(CommandRemoveAllSections, this.DoRemoveAllSections);
            this.AddCommand<SlideClickContext>(CommandSectionMoveUp, this.DoSectionMoveUp);
            this.AddCommand<SlideClickContext>(CommandSectionMoveDown, this.DoSectionMoveDown);
            this.AddCommand<SlideClickContext>(CommandImportImages, this.DoImportImages);
        }

        /// <summary>
        /// A null id list clears the selection. Otherwise ids are matched against the current
        /// document's slides, so unknown ids drop out and the result follows document order, not
        /// message order.
        /// </summary>
        private void DoSelectSlide(Messages.UI.DoSelectSlideMessage e)
        {
            if (e.Slides == null)
            {
                Control.SetSelectedItems(null);
            }
            else
            {
                var sels = Global.CurrentDocument.Slides.Where(s => e.Slides.Contains(s.Id)).ToArray();
                Control.SetSelectedItems(sels);
            }
        }

        private void DoNewSlide(SlideClickContext ctx)
        {
            this.DoNewSlide(ctx, false);
        }

        private void DoNewEmptySlide(SlideClickContext ctx)
        {
            this.DoNewSlide(ctx, true);
        }

        /// <summary>
        /// Shared by the blank and empty variants, which differ only in the creation mode sent.
        /// </summary>
        private void DoNewSlide(SlideClickContext ctx, bool empty)
        {
            int index = 0;
            SlideSectionModel section = null;
            if (ctx is SlideItemClickContext)
            {
                var ictx = (SlideItemClickContext)ctx;
                // The anchor is the last selected slide when there is a selection, otherwise the
                // slide nearest the click.
                var dst = ictx.Selected != null ? ictx.Selected.Last() : ictx.ClosestSlide;
                section = dst.Section;
                index = ItemsSource.IndexOf(dst);
                // Inserts after the anchor when there is a selection or the click hit the item's
                // middle or bottom; a top click inserts before it. For example, a closest slide at
                // index 4 gives 4 for a top click and 5 for a bottom click.
                if (ictx.Selected != null || ictx.Position.HasFlag(Positions.Bottom) || ictx.Position.HasFlag(Positions.Middle))
                    index++;
            }
            else if (ctx is SlideSectionClickContext)
            {
                var sctx = (SlideSectionClickContext)ctx;
                // A section click appends after that section's last slide. Any other context keeps
                // index 0 and a null section.
                section = sctx.ClosestSection;
                var lastInSection = ItemsSource.Last(i => i.Section == section);
                index = ItemsSource.IndexOf(lastInSection) + 1;
            }

            var mode = empty ? Messages.Document.DoCreateSlideMessage.CreationMode.Empty : Messages.Document.DoCreateSlideMessage.CreationMode.Blank;

            var msg = new Messages.Document.DoCreateSlideMessage(mode)
            {
                Section = section,
                Index = index,
            };

            _messenger.Publish("msg.document.docreateslide", msg);
        }

        private void DoDuplicateSlide(SlideClickContext ctx)
        {
            if (ctx is SlideItemClickContext)
            {
                var ictx = (SlideItemClickContext)ctx;
                // Duplicates go right after the anchor, either the last selected slide or the
                // nearest one.
                var dst = ictx.Selected != null ? ictx.Selected.Last() : ictx.ClosestSlide;
                var section = dst.Section;
                var appendIndex = ItemsSource.IndexOf(dst);
                appendIndex += 1;

                var slides = new List<SlideModel>();
                if (ictx.Selected == null)
                {
                    slides.Add(ictx.ClosestSlide);
                }
                else
                {
                    slides.AddRange(ictx.Selected);
                }

                // Ids are taken only from what FilterOnlyActualSlides lets through. The section id
                // is null when the anchor has no section.
                var ids = slides.FilterOnlyActualSlides().Select(s => s.Id).ToArray();
                var msg = new Messages.Document.DoDuplicateSlideMessage(appendIndex, ids, section?.Id);

                _messenger.Publish("msg.document.doduplicateslide", msg);
            }
        }

        /// <summary>
        /// Acts only on item clicks; other contexts publish nothing.
        /// </summary>
        private void DoDeleteSlide(SlideClickContext ctx)
        {
            if (ctx is SlideItemClickContext)
            {
                var ictx = (SlideItemClickContext)ctx;
                var slides = new List<SlideModel>();
                if (ictx.Selected == null)
                {
                    slides.Add(ictx.ClosestSlide);
                }
                else
                {
                    slides.AddRange(ictx.Selected);
                }

                // A null selection still yields one slide, the nearest, so this returns only when
                // the selection is present but empty.
                if (slides.Count == 0)
                {
                    return;
                }

                var msg = new Messages.Document.DoRemoveSlideMessage(slides.FilterOnlyActualSlides().Select(s => s.Id).ToArray(), false);
                _messenger.Publish("msg.document.doremoveslide", msg);
            }
        }

        /// <summary>
        /// Places the section boundary at the nearest slide, moving it one past that slide only for
        /// bottom clicks; unlike new slides, middle clicks do not move it. For example, nearest
        /// index 2 clicked at the bottom gives 3.
        /// </summary>
        private void DoAddSection(SlideClickContext ctx)
        {
            if (ctx is SlideItemClickContext)
            {
                var ictx = ctx as SlideItemClickContext;
                var slides = ItemsSource;
                var slide = ictx.ClosestSlide;
                var index = slides.IndexOf(slide);
                if (ictx.Position.HasFlag(Positions.Bottom))
                    index++;
                var msg = new Messages.Document.DoAddSectionMessage(index, null, false);
                _messenger.Publish("msg.document.doaddsection", msg);
            }
        }

        private void DoRenameSection(SlideClickContext ctx)
        {
            if (!(ctx is SlideSectionClickContext))
                return;

            var sctx = ctx as SlideSectionClickContext;
            var sect = sctx.ClosestSection;
            if (sect == null)
                return;

            var caption = "Rename section";
            var message = "Section name";
            var input = sect.Title;

            // OK with empty text returns false and publishes nothing. Every other outcome returns
            // true, and the rename is published only on OK.
            Func<string, MessageBoxResult, bool> callback = (string s, MessageBoxResult result) =>
            {
                if (result == MessageBoxResult.Ok)
                {
                    if (String.IsNullOrEmpty(s))
                        return false;
                    // The old title is read when the callback runs, not when the dialog opens.
                    var msg = new Messages.Document.DoRenameSectionMessage(sect.Id, sect.Title, s);
                    _messenger.Publish("msg.document.dorenamesection", msg);
                }
                return true;
            };

            var opts = new MessageBoxOptions { OkButtonTitle = "Rename" };
            PDMessageBox.Input(caption, message, input, callback, null, opts);
        }

        private void DoRemoveSection(SlideClickContext ctx)
        {
            if (ctx is SlideSectionClickContext)
            {
                var sctx = ctx as SlideSectionClickContext;
                // Sends a one-element id array, so it removes only the clicked section.
                var msg = new Messages.Document.DoRemoveSectionMessage(new int[] { sctx.ClosestSection.Id });
                _messenger.Publish("msg.document.doremovesection", msg);
            }
        }
        private void DoRemoveSectionAndSlides(SlideClickContext ctx)
        {
            if (ctx is SlideSectionClickContext)
            {
                var sctx = ctx as SlideSectionClickContext;
                // Same message as a plain remove, but with WithSlides set.
                var msg = new Messages.Document.DoRemoveSectionMessage(new int[] { sctx.ClosestSection.Id }) { WithSlides = true };
                _messenger.Publish("msg.document.doremovesection", msg);
            }
        }
        private void DoRemoveAllSections(SlideClickContext ctx)
        {
            if (ctx is SlideSectionClickContext)
            {
                // Sends null in place of an id list. A section click is required, but the clicked
                // section itself is not used.
                var msg = new Messages.Document.DoRemoveSectionMessage(null);
                _messenger.Publish("msg.document.doremovesection", msg);
            }
        }
        private void DoSectionMoveUp(SlideClickContext ctx)
        {
            if (ctx is SlideSectionClickContext)
            {
                var sctx = ctx as SlideSectionClickContext;
                // Only the section id travels; whether moving is allowed was decided by
                // BuildHeaderContextMenu.
                var msg = new Messages.Document.DoSectionMoveUpMessage(sctx.ClosestSection.Id);
                _messenger.Publish("msg.document.dosectionmoveup", msg);
            }
        }
        private void DoSectionMoveDown(SlideClickContext ctx)
        {
            if (ctx is SlideSectionClickContext)
            {
                var sctx = ctx as SlideSectionClickContext;
                var msg = new Messages.Document.DoSectionMoveDownMessage(sctx.ClosestSection.Id);
                _messenger.Publish("msg.document.dosectionmovedown", msg);
            }
        }

        /// <summary>
        /// Finds its index and section the same way as DoNewSlide, so the two must be kept in step.
        /// </summary>
        private void DoImportImages(SlideClickContext ctx)
        {
            int index = 0;
            SlideSectionModel section = null;
            if (ctx is SlideItemClickContext)
            {
                var ictx = (SlideItemClickContext)ctx;
                var dst = ictx.Selected != null ? ictx.Selected.Last() : ictx.ClosestSlide;
                section = dst.Section;
                index = ItemsSource.IndexOf(dst);
                if (ictx.Selected != null || ictx.Position.HasFlag(Positions.Bottom) || ictx.Position.HasFlag(Positions.Middle))
                    index++;
            }
            else if (ctx is SlideSectionClickContext)
            {
                var sctx = (SlideSectionClickContext)ctx;
                section = sctx.ClosestSection;
                var lastInSection = ItemsSource.Last(i => i.Section == section);
                index = ItemsSource.IndexOf(lastInSection) + 1;
            }

            var msg = new Messages.Document.DoImportImagesMessage()
            {
                Section = section,
                Index = index,
            };

            _messenger.Publish("msg.document.doimportimages", msg);
        }

        private void DoDisplaySection(Messages.UI.DoDisplaySectionMessage e)
        {
            if (e.Display)
            {
                var view = Control.ItemsSource as ICollectionView;
                // The count check stops repeated display messages from stacking a second grouping.
                if (view.GroupDescriptions.Count == 0)
                {
                    view.GroupDescriptions.Add(new PropertyGroupDescription("Section"));
                }
            }
            else
            {
                var view = Control.ItemsSource as ICollectionView;
                // Clear removes every grouping, not just the Section one added above.
                view.GroupDescriptions.Clear();
            }
        }

        #endregion
    }
}
