/*
 * Defines the message vocabulary for the application's messenger. Each nested static class groups
 * string keys with the message types sent under them, by area: notifications, UI state,
 * navigation, slide explorer, document editing and settings. A sender pairs a key with a message
 * instance, and a subscriber registers a handler for the same key and type, as
 * UINavigationMessageListener does for the two navigation keys. Most message classes derive from
 * BaseMessage and only carry data. Many fix their values in the constructor through protected
 * setters, while others expose public setters that senders fill in after construction.
 */
using System;
using PD.Core.Messages;
using PD.Core.Models;
using ProcessDocumentor.Metro.Controls;
using ProcessDocumentor.Metro.Models;
using SlideDragEntry = ProcessDocumentor.Metro.Controls.SlideDragContext<ProcessDocumentor.Metro.Models.SlideModel>.SlideDragEntry;

namespace ProcessDocumentor.Metro
{
    using PD.Core.PdService;

    public static class Messages
    {
        public static class Notifications
        {
            public const string NewNotification = "msg.notification";
            public const string UpdateNotification = "update.notification";

            /// <summary>
            /// Info is the first member and therefore the enum's default value, so it matches what
            /// the constructor below assigns anyway.
            /// </summary>
            public enum NotificationType
            {
                Info,
                Warning,
                Error
            }

            /// <summary>
            /// Unlike most messages here, the two notification payloads derive from no message base
            /// class, so they carry only the properties shown.
            /// </summary>
            public class ApplicationNotificationMessage
            {
                public ApplicationNotificationMessage()
                {
                    // TotalMilliseconds is a double, so the cast drops the fraction: a span of
                    // 2.5007 seconds gives 2500. Each new message starts with the application-wide
                    // display time and the Info level, and a sender overrides either after
                    // construction.
                    NotificationTimeMsec = (int)UIConstants.AppNotificationTime.TotalMilliseconds;
                    NotificationType = NotificationType.Info;
                }

                public NotificationType NotificationType { get; set; }
                /// <summary>
                /// The constructor gives no default here, so the text stays null until a sender
                /// sets it.
                /// </summary>
                public string Notification { get; set; }
                public int NotificationTimeMsec { get; set; }
            }

            public class UpdateNotificationMessage
            {
                public UpdateInfo UpdateInfo { get; set; }
            }
        }

        public static class UI
        {
            public const string DocumentOpening = "msg.ui.documentopening";
            public const string DocumentOpened = "msg.ui.documentopened";
            public const string DocumentClosing = "msg.ui.documentclosing";
            public const string DocumentClosed = "msg.ui.documentclosed";
            public const string DocumentSaving = "msg.ui.documentsaving";
            public const string DocumentSaved = "msg.ui.documentsaved";

            public const string DoSelectSlide = "msg.ui.doselectslide";
            public const string DoDisplaySection = "msg.ui.dodisplaysection";

            public const string SlideImageChanged = "msg.ui.slideimagechanged";

            public const string DoGlobalBusyBegin = "msg.ui.globalbusybegin";
            public const string DoGlobalBusyEnd = "msg.ui.globalbusyend";

            /// <summary>
            /// The opening/opened, closing/closed and saving/saved messages are empty markers: the
            /// type and key alone say which stage of the document's lifecycle is being reported.
            /// </summary>
            public class DocumentOpeningMessage : BaseMessage
            {
                public DocumentOpeningMessage()
                { }
            }

            public class DocumentOpenedMessage : BaseMessage
            {
                public DocumentOpenedMessage()
                { }
            }

            public class DocumentClosingMessage : BaseMessage
            {
                public DocumentClosingMessage()
                { }
            }

            public class DocumentClosedMessage : BaseMessage
            {
                public DocumentClosedMessage()
                { }
            }

            public class DocumentSavingMessage : BaseMessage
            {
                public DocumentSavingMessage()
                { }
            }

            /// <summary>
            /// Derives from FaultableMessage instead of BaseMessage, the only message of the
            /// document lifecycle group that does.
            /// </summary>
            public class DocumentSavedMessage : FaultableMessage
            {
                public DocumentSavedMessage()
                { }
            }

            public class DoSelectSlideMessage : BaseMessage
            {
                /// <summary>
                /// Arrays are reference types, so the caller's array itself is stored. Later
                /// changes to it are visible through Slides, and null is accepted.
                /// </summary>
                public DoSelectSlideMessage(int[] slides)
                {
                    Slides = slides;
                }

                public int[] Slides { get; protected set; }
            }

            public class DoDisplaySectionMessage : BaseMessage
            {
                public DoDisplaySectionMessage(bool show)
                {
                    Display = show;
                }

                public bool Display { get; protected set; }
            }

            public class SlideImageChangedMessage : BaseMessage
            {
                public SlideImageChangedMessage()
                { }
            }
        }

        public static class UINavigation
        {
            public const string GoToFileMenu = "msg.uinav.gotofilemenu";
            public const string GoToMainPage = "msg.uinav.gotomainpage";

            public class GoToFileMenuMessage : BaseMessage
            {
                /// <summary>
                /// Page chooses which sub-page of the file menu the navigation listener switches
                /// to. A value without a case there leaves the current sub-page unchanged.
                /// </summary>
                public GoToFileMenuMessage(FileMenuPageType page)
                {
                    Page = page;
                }

                public FileMenuPageType Page { get; protected set; }
            }

            public class GoToMainPageMessage : BaseMessage
            {
                public GoToMainPageMessage()
                { }
            }
        }

        public static class SlidesExplorer
        {
            public const string DoNewSlide = "msg.slidesexplorer.do.newlide";
            public const string DoDeleteSlide = "msg.slideexplorer.do.deletelide";

            public const string OnSlideCreated = "msg.slidesexplorer.on.slidecreated";
            public const string OnSlideDeleted = "msg.slidesexplorer.on.slidedeleted";

            /// <summary>
            /// The explorer messages use public setters, so Slides is null until the sender assigns
            /// it. The create request and the created and deleted notices pair each slide with an
            /// int, while the delete request carries the slides alone.
            /// </summary>
            public class DoNewSlideMessage : BaseMessage
            {
                public Tuple<int, SlideModel>[] Slides { get; set; }
            }

            public class OnSlideCreatedMessage : BaseMessage
            {
                public Tuple<int, SlideModel>[] Slides { get; set; }
            }

            public class DoDeleteSlideMessage : BaseMessage
            {
                public SlideModel[] Slides { get; set; }
            }

            public class OnSlideDeletedMessage : BaseMessage
            {
                public Tuple<int, SlideModel>[] Slides { get; set; }
            }
        }

        public static class Document
        {
            public const string DoOpen = "msg.document.doopen";
            public const string DoClose = "msg.document.doclose";
            public const string DoSave = "msg.document.dosave";
            public const string DoAddSlide = "msg.document.doaddslide";
            public const string DoCreateSlide = "msg.document.docreateslide";
            public const string DoRemoveSlide = "msg.document.doremoveslide";
            public const string DoDuplicateSlide = "msg.document.doduplicateslide";
            public const string DoAddSection = "msg.document.doaddsection";
            public const string DoRemoveSection = "msg.document.doremovesection";
            public const string DoRenameSection = "msg.document.dorenamesection";
            public const string DoSectionMoveUp = "msg.document.dosectionmoveup";
            public const string DoSectionMoveDown = "msg.document.dosectionmovedown";
            public const string DoImportImages = "msg.document.doimportimages";
            public const string DoChangeImage = "msg.document.dochangedimage";

            public const string SlideMoved = "msg.document.slidemoved";

            public class DoOpenMessage : BaseMessage
            {
                public enum OpenMode
                {
                    None,
                    Existing,
                    New
                }

                /// <summary>
                /// Mode is fixed here. Document and Force have public setters and default to null
                /// and false, so an open request carries a document only if the sender attaches
                /// one.
                /// </summary>
                public DoOpenMessage(OpenMode mode)
                {
                    Mode = mode;
                }

                public OpenMode Mode { get; protected set; }
                public PD.Core.Models.Document Document { get; set; }
                public bool Force { get; set; }
            }

            /// <summary>
            /// Derives from CancelMessage rather than BaseMessage. Force defaults to false unless
            /// the sender sets it.
            /// </summary>
            public class DoCloseMessage : CancelMessage
            {
                public bool Force { get; set; }
            }

            public class DoSaveMessage : BaseMessage
            {
                /// <summary>
                /// ShowDialog defaults to false when the sender does not set it.
                /// </summary>
                public bool ShowDialog { get; set; }
            }

            public class DoAddSlideMessage : BaseMessage
            {
                /// <summary>
                /// Each tuple pairs a nullable int with a slide, so a sender can leave the int
                /// unset for individual slides within the same request.
                /// </summary>
                public DoAddSlideMessage(Tuple<int?, SlideModel>[] slides)
                {
                    Slides = slides;
                }

                public Tuple<int?, SlideModel>[] Slides { get; protected set; }
            }

            public class DoCreateSlideMessage : BaseMessage
            {
                public enum CreationMode
                {
                    None,
                    Blank,
                    Empty,
                    Screenshot
                }

                /// <summary>
                /// Only the mode comes from the constructor. Section and Index stay null unless
                /// assigned afterwards, so a sender that wants a particular section or index must
                /// set them itself.
                /// </summary>
                public DoCreateSlideMessage(CreationMode mode)
                {
                    Mode = mode;
                }

                public CreationMode Mode { get; protected set; }
                public SlideSectionModel Section { get; set; }
                public int? Index { get; set; }
            }

            public class DoRemoveSlideMessage : BaseMessage
            {
                /// <summary>
                /// forceRemove is optional and defaults to false, so callers that pass only the
                /// slide indices get a removal without the force flag.
                /// </summary>
                public DoRemoveSlideMessage(int[] slides, bool forceRemove = false)
                {
                    Slides = slides;
                    ForceRemove = forceRemove;
                }

                public int[] Slides { get; protected set; }
                public bool ForceRemove { get; protected set; }
            }

            public class DoDuplicateSlideMessage : BaseMessage
            {
                /// <summary>
                /// sectionId is nullable, so a duplicate can be requested without naming any
                /// section.
                /// </summary>
                public DoDuplicateSlideMessage(int index, int[] slides, int? sectionId)
                {
                    Index = index;
                    Slides = slides;
                    SectionId = sectionId;
                }

                public int Index { get; protected set; }
                public int[] Slides { get; protected set; }
                public int? SectionId { get; protected set; }
            }
            
            public class DoAddSectionMessage : BaseMessage
            {
                /// <summary>
                /// Sets Index and CreateEmptySlide and leaves Slides null. A null, empty or
                /// whitespace-only title is replaced by the resource default, so "  " gives the
                /// default title, while " Intro " is kept as is, spaces included.
                /// </summary>
                public DoAddSectionMessage(int index, string title, bool createEmptySlide)
                {
                    Index = index;
                    CreateEmptySlide = createEmptySlide;
                    Slides = null;
                    Title = string.IsNullOrWhiteSpace(title) ?
                            Properties.Resources.Document_Section_Title_DefaultTitle :
                            title;
                }

                /// <summary>
                /// Sets Slides and leaves Index null. CreateEmptySlide is never assigned here and
                /// stays false. Whether Index holds a value is therefore what tells this form apart
                /// from the first. The title falls back to the default exactly as above.
                /// </summary>
                public DoAddSectionMessage(string title, int[] slides)
                {
                    Index = null;
                    Slides = slides;
                    Title = string.IsNullOrWhiteSpace(title) ? 
                            Properties.Resources.Document_Section_Title_DefaultTitle : 
                            title;
                }

                public int? Index { get; protected set; }
                public bool CreateEmptySlide { get; protected set; }
                public int[] Slides { get; protected set; }
                public string Title { get; protected set; }
            }

            /// <summary>
            /// Only the section ids come through the constructor. WithSlides has a public setter
            /// and stays false unless a sender sets it.
            /// </summary>
            public class DoRemoveSectionMessage : BaseMessage
            {
                public DoRemoveSectionMessage(int[] section)
                {
                    Sections = section;
                }

                public bool WithSlides { get; set; }
                public int[] Sections { get; protected set; }
            }

            public class DoRenameSectionMessage : BaseMessage
            {
                /// <summary>
                /// The old title and the new title both travel with the message, so a handler
                /// receives the section id, the previous name and the replacement together.
                /// </summary>
                public DoRenameSectionMessage(int sectionId, string from, string to)
                {
                    SectionId = sectionId;
                    From = from;
                    To = to;
                }

                public int SectionId { get; protected set; }
                public string From { get; protected set; }
                public string To { get; protected set; }
            }

            public class DoSectionMoveUpMessage : BaseMessage
            {
                public DoSectionMoveUpMessage(int sectionId)
                {
                    SectionId = sectionId;
                }

                public int SectionId { get; protected set; }
            }

            public class DoSectionMoveDownMessage : BaseMessage
            {
                public DoSectionMoveDownMessage(int sectionId)
                {
                    SectionId = sectionId;
                }

                public int SectionId { get; protected set; }
            }

            public class DoChangeImageMessage : BaseMessage
            {
                public DoChangeImageMessage(int slideId, string imagePath)
                {
                    SlideId = slideId;
                    ImagePath = imagePath;
                }
                
                public int SlideId { get; protected set; }
                public string ImagePath { get; protected set; }
            }
            
            public class SlideMovedMessage : BaseMessage
            {
                /// <summary>
                /// Slides is fixed at construction, but NewPosition has a public setter, unlike
                /// every other property in this class, so it can be changed after the message is
                /// created.
                /// </summary>
                public SlideMovedMessage(SlideDragEntry[] slides, int newPosition)
                {
                    Slides = slides;
                    NewPosition = newPosition;
                }

                public SlideDragEntry[] Slides { get; protected set; }
                public int NewPosition { get; set; }
            }

            public class DoImportImagesMessage : BaseMessage
            {
                /// <summary>
                /// Section, Index and Images are all null until the sender sets them; the
                /// constructor assigns nothing.
                /// </summary>
                public DoImportImagesMessage()
                {
                }

                public SlideSectionModel Section { get; set; }
                public int? Index { get; set; }
                public string[] Images { get; set; }
            }
        }

        public static class Settings
        {
            /// <summary>
            /// This group has only a key and no message class of its own.
            /// </summary>
            public const string AccountsChanged = "settings.accountschanged";
        }
    }
}
