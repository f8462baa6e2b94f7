/*
 * Serves as the view model of the main page. It holds the open document's slides, the selected
 * slide, and the drawing and application options. It reaches the rest of the application in two
 * ways: through the messenger, where it publishes "msg.document.*" requests and subscribes to
 * document, slide, notification and recorder messages, and through string-keyed values, events and
 * commands kept by its PageModel base. The constructor only resolves services. Initialize must run
 * after it: it registers events, commands and values, restores layout and drawing settings, and
 * finally asks for a blank document to be opened. Each slide image replacement first publishes a
 * dochangedimage message, then sets the new path and refreshes command states.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using Bobasoft;
using Bobasoft.Presentation;
using Bobasoft.Presentation.MVVM;
using PD.Controls;
using PD.Core;
using PD.Core.BaseImageOperations;
using PD.Core.Capture;
using PD.Core.Capture.Screen;
using static PD.Core.CoreMessages.Models;
using static PD.Core.CoreMessages.Recording;
using PD.Core.DialogService;
using PD.Core.Input;
using PD.Core.Messaging;
using PD.Core.Models;
using PD.Core.PDSettings;
using static PD.Core.PDSettings.AppSettings;
using PD.Core.PDSettings.Models;
using PD.Core.Threading;
using PD.Core.UndoManager;
using PD.Outputs.Local;
using PD.Outputs.Remote;
using PD.Outputs.Remote.ImageShack;
using PD.Outputs.Remote.Mail;
using ProcessDocumentor.Metro.Controls;
using ProcessDocumentor.Metro.Helpers;
using static ProcessDocumentor.Metro.Messages.Document;
using static ProcessDocumentor.Metro.Messages.Notifications;
using static ProcessDocumentor.Metro.Messages.UI;
using static ProcessDocumentor.Metro.Messages.UINavigation;
using ProcessDocumentor.Metro.Models;
using static ProcessDocumentor.Metro.PDSettings.UISettings;
using ProcessDocumentor.Metro.Properties;
using MessageBox = System.Windows.MessageBox;
using BitmapFile = PD.Core.BaseImageOperations.BitmapSourceFileProvider;

using WinForms = System.Windows.Forms;
using Point = System.Windows.Point;
using IoC = Bobasoft.IoC;
using Path = System.IO.Path;
using ColorConverter = System.Windows.Media.ColorConverter;
using BitmapExt = PD.Core.Capture.Screen.BitmapExt;

#endregion

namespace ProcessDocumentor.Metro
{
    /// <summary>
    /// Services are resolved in the constructor, but all wiring happens in the Initialize override,
    /// so members that use _settings, _messenger or DrawingOptions expect Initialize to have run
    /// first.
    /// </summary>
    public class MainPageViewModel : PageModel
    {
        #region Nested type: DrawingColor

        public enum DrawingColor
        {
            Color1,
            Color2
        }

        #endregion

        #region Members

        /// <summary>
        /// String keys under which the base class stores values with SetValue and reads them back
        /// with GetValue; the key text is what links a value to its readers.
        /// </summary>
        private const string ValueVersion = "version";
        private const string ValueStatusText = "status.text";
        private const string ValueStatusTooltip = "status.tooltip";
        private const string ValueStatusNotificatuion = "status.notification";
        public const string ValueScale = "status.scale";
        public const string ValueShareEmailVisible = "value.share.email.visible";
        public const string ValueColorSelectedIndex = "drawing.color.selectedindex";
        public const string ValueCanEdit = "document.canedit";
        public const string ValueRecordingType = "ui.recordingtype";
        public const string ValueCapturingType = "ui.capturingtype";


        /// <summary>
        /// Event keys registered in InitializeEvents with AddEvent, each tied there to one handler
        /// method of this class.
        /// </summary>
        private const string EventOnScaleChanged = "status.onscalechanged";
        private const string EventOnShapeOptionsChanged = "drawings.onshapeoptionschanged";
        private const string EventOnFontOptionsChanged = "drawings.onfontoptionschanged";
        private const string EventOnCaptureChanged = "ui.oncapturechanged";

        public const string EventColorSelected = "drawing.colorselected";
        public const string EventToolsSelected = "tools.selected";

        /// <summary>
        /// Command keys registered with AddCommand in InitializeCommands; several of them also have
        /// their enabled state switched later by RefreshCommandsState or UpdateUndoRedo.
        /// </summary>
        private const string DoToggleNotes = "slides.togglenotes";
        private const string CommandClearHistory = "slides.clear";
        private const string CommandFitSlide = "status.fitslide";

        public const string CommandFileMenuGo = "filemenu.go";

        public const string CommandRecordingSessionScreen = "recording.session.screen";
        public const string CommandRecordingSessionWindow = "recording.session.window";
        public const string CommandRecordingSessionRegion = "recording.session.region";

        public const string CommandRecordingStandaloneScreen = "recording.standalone.screen";
        public const string CommandRecordingStandaloneWindow = "recording.standalone.window";
        public const string CommandRecordingStandaloneRegion = "recording.standalone.region";
        public const string CommandRecordingStop = "recording.stop";

        public const string CommandOpenDialog = "test.opendialog1";

        public const string CommandExportGo = "export.go";

        public const string CommandShareGo = "share.go";

        public const string CommandUndo = "undo";
        public const string CommandRedo = "redo";

        public const string CommandCopyTo = "current.copytoclip";
        public const string CommandSaveAs = "current.saveas";
        public const string CommandCurrentInsertFromClip = "current.insertfromclip";
        public const string CommandCurrentInsertFromFile = "current.insertfromfile";
        public const string CommandCurrentCaptureScreen = "current.capture.screen";
        public const string CommandCurrentCaptureWindow = "current.capture.window";
        public const string CommandCurrentCaptureRegion = "current.capture.region";
        public const string CommandCurrentDeleteImage = "current.deleteimage";
        public const string CommandShareImageShack = "share.imageshack";
        public const string CommandShareEmail = "share.email";
        public const string CommandShareWebDAV = "share.webdav";
        public const string CommandShareDropbox = "share.dropbox";
        public const string CommandShareFTP = "share.ftp";

        public const string CommandToolsValidate = "tools.validate";
        /// <summary>
        /// Raised when application options change; OnOptionChanged copies Options back into the
        /// settings store.
        /// </summary>
        private const string EventOnOptionChanged = "option.changed";

        

        /// <summary>
        /// After a document opens, this holds the very collection of Global.CurrentDocument, so
        /// Clear empties the document's own slide list, not a copy.
        /// </summary>
        private ObservableCollection<SlideModel> _slides;
        private SlideModel _slide;
        private DrawingOptionsModel _drawingOptions;
        private AppOptionsModel _options;
        private bool _showNotes;
        private DocumentModel _document;
        private IUndoManager _undoManager;
        private IMessenger _messenger;
        /// <summary>
        /// Fit mode flag: set by the fit-slide command and cleared by the scale-changed event;
        /// while set, every slide selection resets the scale through DoFitSlideToWindow.
        /// </summary>
        private bool _isFitToWindow;
        private IDialogService _dialogService;
        private IRecordingController _recordingController;
        /// <summary>
        /// The dialog opened when recording starts, or null when none is held; it blocks a second
        /// dialog on a repeated Recording state and lets Stopped act only once.
        /// </summary>
        private DialogContext _stopRecordingDialog;
        /// <summary>
        /// Id of the newest notification. A clearing timer only wipes the status text if its own id
        /// still matches this one.
        /// </summary>
        private string _latestNotificationID;
        private ISettingsManager _settings;
        private IHotkeyController _hotkeyController;
        /// <summary>
        /// Name of the last tool passed to OnToolSelected, for example "line", "arrow" or
        /// "pointer"; it stays null until the first selection.
        /// </summary>
        private string _previouseTool;
        /// <summary>
        /// Per tool name, a copy of the shape and font options in use when that tool was last left;
        /// this copy wins over UIConstants.DefaultDrawingOptions when the tool is picked again.
        /// </summary>
        private Dictionary<string, Tuple<ShapeOptions, FontOptions>> _previouseToolOptions = new Dictionary<string, Tuple<ShapeOptions, FontOptions>>();
        /// <summary>
        /// Guard flag, false while OnToolSelected or DoToolsValidate are changing DrawingOptions,
        /// so a tools-validate command run during those changes returns at once.
        /// </summary>
        private bool _allowToolValidate = true;

        #endregion

        #region Constructors

        /// <summary>
        /// Services come from the IoC container only outside design mode; in the designer all
        /// service fields stay null and only the empty Slides collection exists.
        /// </summary>
        public MainPageViewModel()
        {
            Slides = new ObservableCollection<SlideModel>();
            if (!ClientEnvironment.IsInDesignMode)
            {
                _undoManager = Bobasoft.IoC.Resolve<IUndoManager>();
                _messenger = Bobasoft.IoC.Resolve<IMessenger>();
                _dialogService = Bobasoft.IoC.Resolve<IDialogService>();
                _recordingController = Bobasoft.IoC.Resolve<IRecordingController>();
                _settings = Bobasoft.IoC.Resolve<ISettingsManager>();
                _hotkeyController = Bobasoft.IoC.Resolve<IHotkeyController>();
            }
        }

        #endregion

        #region Properties

        public ObservableCollection<SlideModel> Slides
        {
            get { return _slides; }
            set { SetProperty(ref _slides, value, "Slides"); }
        }

        public SlideModel Slide
        {
            get { return _slide; }
            set
            {
                // OnSlideChanged runs only when SetProperty reports a change, so assigning the
                // slide that is already selected does not refresh status or command states.
                if (SetProperty(ref _slide, value, "Slide"))
                {
                    // DO onchanged methods
                    OnSlideChanged();
                }
            }
        }

        public DrawingOptionsModel DrawingOptions
        {
            get { return _drawingOptions; }
            set { SetProperty(ref _drawingOptions, value, "DrawingOptions"); }
        }

        public AppOptionsModel Options
        {
            get { return _options; }
            set { SetProperty(ref _options, value, "Options"); }
        }

        public bool ShowNotes
        {
            get { return _showNotes; }
            set { SetProperty(ref _showNotes, value, "ShowNotes"); }
        }

        public DocumentModel Document
        {
            get { return _document; }
            set { SetProperty(ref _document, value, "Document"); }
        }

        /// <summary>
        /// Filled in Initialize: Fonts holds the font family sources from UIConstants.Fonts sorted
        /// by name, and FontSize is the UIConstants.DrawingsFontSize array.
        /// </summary>
        public string[] Fonts { get; protected set; }
        public double[] FontSize { get; protected set; }

        #endregion

        #region Controller methods

        protected override void Initialize()
        {
            // Events and commands are registered before values and drawing options are set up, and
            // the blank document is requested last, after every messenger subscription is in
            // place, so a document-opened reply can be received.
            InitializeEvents();
            InitializeCommands();
            InitializeValues();
            var layout = _settings.Get<Layout>();
            // Written to the field, not the property, so no change notification is raised for the
            // stored notes setting here.
            _showNotes = layout.NotesShow;

            // Every change in the undo history re-evaluates whether the Undo and Redo commands are
            // enabled.
            _undoManager.Changed += (sender, args) =>
                {
                    UpdateUndoRedo();
                };

            InitilizeDrawings();

            Fonts = UIConstants.Fonts.Select(f => f.Source).OrderBy(f => f).ToArray();
            FontSize = UIConstants.DrawingsFontSize;

            CreateBlankDocument();

            Options =  Global.Options;
        }

        /// <summary>
        /// Builds a core Document with the default title, no sections and empty author, description
        /// and title, then hands it to the document layer as an Existing open request instead of
        /// filling Slides itself.
        /// </summary>
        private void CreateBlankDocument()
        {
            var settings = new DefaultDocumentSettings();
            var document = new Document()
                               {
                                   Name = settings.DocumentTitle,
                                   Sections = new Section[]{},
                                   Options = new DocumentOptions()
                                                 {
                                                     AuthorName = "",
                                                     Description = "",
                                                     Title = ""
                                                 },
                                   
                               };
            var mes = new DoOpenMessage(DoOpenMessage.OpenMode.Existing)
                          {
                              Document = document,
                          };
            _messenger.Publish("msg.document.doopen", mes);
        }

        protected void InitializeEvents()
        {
            AddEvent(EventOnOptionChanged, OnOptionChanged);
            AddEvent(EventOnScaleChanged, OnScaleChanged);
            AddEvent(EventOnShapeOptionsChanged, OnShapeOptionsChanged);
            AddEvent(EventOnFontOptionsChanged, OnFontOptionsChanged);
            AddEvent<string>(EventToolsSelected, OnToolSelected);
            AddEvent(EventOnCaptureChanged, OnCaptureChanged);
            
            // Document open and close messages drive the slide list and the hotkey capture state;
            // slide image changes only refresh command states.
            _messenger.Subscribe<DocumentClosedMessage>(this, "msg.ui.documentclosed", OnDocumentClosed);
            
            _messenger.Subscribe<DocumentOpenedMessage>(this, "msg.ui.documentopened", OnDocumentOpened);
            
            _messenger.Subscribe<SlideImageChangedMessage>(this, "msg.ui.slideimagechanged", OnSlideImageChanged);

            _messenger.Subscribe<NewSlideMessage>(this, PD.Core.CoreMessages.Models.NewSlide, OnNewSlide);
            
            _messenger.Subscribe<ApplicationNotificationMessage>(this, "msg.notification", OnNewNotification);

            // Recorder state changes open and close the recording dialog in
            // OnRecordingStateChanged.
            _messenger.Subscribe<RecorderStateChangedMessage>(this, PD.Core.CoreMessages.Recording.RecorderStateChanged, OnRecordingStateChanged);
        }

        /// <summary>
        /// Parses the two capture type values back into the layout settings. Enum.Parse ignores
        /// case, so "screen" and "Screen" both give CaptureType.Screen, and a string that names no
        /// CaptureType member throws.
        /// </summary>
        private void OnCaptureChanged()
        {
            var layout = _settings.Get<Layout>();
            layout.RecordingType = (CaptureType)Enum.Parse(typeof(CaptureType), GetValue<string>(ValueRecordingType), true);
            layout.CapturingType = (CaptureType)Enum.Parse(typeof(CaptureType), GetValue<string>(ValueCapturingType), true);
        }

        /// <summary>
        /// Keeps the tool and arrow style consistent. An Arrow tool with ArrowStyle.None becomes
        /// Line, and a Line tool with any arrow style becomes Arrow. _previouseTool is renamed to
        /// match, so options saved on the next tool switch land under the tool actually in use.
        /// </summary>
        private void DoToolsValidate()
        {
            if (!_allowToolValidate)
                return;
            // Cleared before DrawingTool is changed, so a validate command raised during that
            // change returns at once; it is set back to true at the end.
            _allowToolValidate = false;
            // Custom tool selection validation
            if (DrawingOptions.DrawingTool == DrawingTool.Arrow)
            {
                if (DrawingOptions.ShapeOptions.ArrowStyle == ArrowStyle.None)
                {
                    DrawingOptions.DrawingTool = DrawingTool.Line;
                    _previouseTool = "line";
                    _allowToolValidate = false;
                }
            }
            else if (DrawingOptions.DrawingTool == DrawingTool.Line)
            {
                if (DrawingOptions.ShapeOptions.ArrowStyle != ArrowStyle.None)
                {
                    DrawingOptions.DrawingTool = DrawingTool.Arrow;
                    _previouseTool = "arrow";
                    _allowToolValidate = false;
                }
            }
            _allowToolValidate = true;
        }

        /// <summary>
        /// Switching from "line" to "arrow" first stores the current options under "line". It then
        /// loads the options last stored for "arrow", or else the arrow defaults from UIConstants.
        /// If neither exists, the current options stay as they are. The pointer tool's options are
        /// never stored.
        /// </summary>
        private void OnToolSelected(string tool)
        {
            _allowToolValidate = false;

            //Deselect all drawings
            if(Slide != null)
                Slide.Drawings.ForEach(d => d.IsSelected = false);

            if (_previouseTool != null)
            {
                if (_previouseTool != "pointer")
                {
                    // Remember the options of the previous tool for its next selection
                    _previouseToolOptions[_previouseTool] = new Tuple<ShapeOptions, FontOptions>(DrawingOptions.ShapeOptions.Map(), DrawingOptions.FontOptions.Map());
                }
            }

            Tuple<ShapeOptions, FontOptions> options = null;
            //Was selected previouse
            if (_previouseToolOptions.ContainsKey(tool))
            {
                options = _previouseToolOptions[tool];
            }

            if (options == null)
            {
                if (UIConstants.DefaultDrawingOptions.ContainsKey(tool))
                {
                    options = UIConstants.DefaultDrawingOptions[tool];
                }
            }

            // Each half is applied only when present, so an entry may restore just shape options
            // or just font options.
            if (options != null)
            {
                if (options.Item1 != null)
                    DrawingOptions.ShapeOptions.Map(options.Item1);
                if (options.Item2 != null)
                    DrawingOptions.FontOptions.Map(options.Item2);
            }
            _previouseTool = tool;

            _allowToolValidate = true;
        }

        /// <summary>
        /// Copies the current shape options into the Drawing settings, which InitilizeDrawings
        /// reads back when it builds the drawing options model.
        /// </summary>
        private void OnShapeOptionsChanged()
        {
            _settings.Get<Drawing>().ShapeOptions = DrawingOptions.ShapeOptions.Map();
        }

        private void OnFontOptionsChanged()
        {
            _settings.Get<Drawing>().FontOptions = DrawingOptions.FontOptions.Map();
        }

        /// <summary>
        /// Shows the text in the status notification value and clears it after NotificationTimeMsec
        /// using a WinForms timer that disposes itself on its first tick. Example: A with 3000 ms,
        /// then B one second later with 5000 ms; A's tick at 3 s finds the id changed and leaves B
        /// showing until 6 s. The WinForms Timer rejects an interval below 1.
        /// </summary>
        void OnNewNotification(ApplicationNotificationMessage message)
        {
            var id = Guid.NewGuid().ToString();
            _latestNotificationID = id;
            SetValue<string>(ValueStatusNotificatuion, message.Notification);
            var timer = new WinForms.Timer();
            timer.Tick += (sender, args) =>
                {
                    timer.Dispose();
                    if (id == _latestNotificationID)
                    {
                        SetValue<string>(ValueStatusNotificatuion, string.Empty);
                    }
                };
            timer.Interval = message.NotificationTimeMsec;
            timer.Start();
        }

        private void OnRecordingStateChanged(RecorderStateChangedMessage recorderStateChangedMessage)
        {
            switch(recorderStateChangedMessage.NewState)
            {
                // A Recording state opens the "recording" dialog only when none is held; any other
                // state except Stopped is ignored.
                case RecorderState.Recording:
                    {
                        if (_stopRecordingDialog != null)
                            return;

                        _stopRecordingDialog = _dialogService.GetDialog("recording");
                        _stopRecordingDialog.Open(null);

                    }
                    break;
                case RecorderState.Stopped:
                    {
                        // Stopped is acted on once for this view's dialog, also when Alt+F4 has
                        // already closed it (Close then does nothing).
                        if(_stopRecordingDialog != null)
                        {
                            _stopRecordingDialog.Close();
                            _stopRecordingDialog = null;
                            // Focusing the slides explorer and resetting the undo manager are
                            // queued with BeginInvoke, so they run after this handler and the
                            // dialog close have been processed.
                            Page.Dispatcher.BeginInvoke((Action)(() =>
                                                                {
                                                                    ((MainPage)Page).slidesExplorer.Focus();
                                                                    _undoManager.Reset();
                                                                }));
                        }
                    }
                    break;
            }
        }

        private void OnNewSlide(NewSlideMessage e)
        {
            // Dispatcher.Invoke runs the body on the page's dispatcher thread and blocks the
            // caller until it finishes, so Slides is read and the add request is published on that
            // thread.
            Page.Dispatcher.Invoke(() =>
                                                {
                                                    var newSlide = Metro.Models.ModelMapper.Map(e.Slide);
                                                    var prevSlide = Slides.LastOrDefault();
                                                    // The new slide joins the section of the last slide
                                                    // in the list; in an empty list its section is left
                                                    // as mapped.
                                                    if (prevSlide != null) newSlide.Section = prevSlide.Section;
                                                    var param = new[]
                                                                    {
                                                                        new Tuple<int?, SlideModel>
                                                                        (
                                                                              null,
                                                                              newSlide
                                                                        )
                                                                    };

                                                    // A one-element batch is sent to the document layer
                                                    // as an add request rather than inserted into Slides
                                                    // here.
                                                    DoAddSlideMessage mes = new DoAddSlideMessage(param);
                                                    _messenger.Publish("msg.document.doaddslide", mes);
                                                });
        }

        /// <summary>
        /// A scale change turns fit mode off, so later slide selections leave the scale where it
        /// is.
        /// </summary>
        private void OnScaleChanged()
        {
            _isFitToWindow = false;
        }

        private void DoFitSlide()
        {
            _isFitToWindow = true;
            DoFitSlideToWindow();
        }

        /// <summary>
        /// Fitting is expressed only as setting the scale value back to 100.
        /// </summary>
        private void DoFitSlideToWindow()
        {
            SetValue<double>(ValueScale, 100.0);
        }

        /// <summary>
        /// Takes the document and its slide collection from Global and selects the first slide kept
        /// by FilterOnlyActualSlides. Hotkey capture resumes here and is paused again in
        /// OnDocumentClosed.
        /// </summary>
        void OnDocumentOpened(DocumentOpenedMessage message)
        {
            Document = Global.CurrentDocument;
            Slides = Global.CurrentDocument.Slides;
            if (Slides.FilterOnlyActualSlides().Any())
            {
                Slide = Slides.FilterOnlyActualSlides().First();
            }
            else
            {
                // Slide may already be null, in which case the setter sees no change and skips
                // OnSlideChanged, so it is called explicitly to reset notes, edit state and
                // commands.
                Slide = null;
                OnSlideChanged();
            }

            UpdateStatusText();

            _hotkeyController.ResumeHotkeyCapture();
        }

        void OnDocumentClosed(DocumentClosedMessage message)
        {
            Clear();
            _hotkeyController.PauseHotkeyCapture();
        }

        void OnSlideImageChanged(SlideImageChangedMessage message)
        {
            RefreshCommandsState();     
        }

        /// <summary>
        /// Writes the whole Options model into the settings manager through OptionsHelper.
        /// </summary>
        void OnOptionChanged()
        {
            OptionsHelper.MapToSettings(Options, _settings);
        }

        #endregion

        

        #region Helper methods

        private void InitializeCommands()
        {
            AddCommand(DoToggleNotes, () =>
                {
                    // The toggled state is also stored in the layout settings, which
                    // OnSlideChanged reads to restore notes for each newly selected slide.
                    ShowNotes = !ShowNotes;
                    var layout = _settings.Get<Layout>();
                    layout.NotesShow = ShowNotes;
                });
            AddCommand(CommandClearHistory, DoClearHistory);
            AddCommand(CommandFitSlide, DoFitSlide);
            AddCommand(CommandFileMenuGo, FileMenuGo);

            // Each session command writes the capture kind into the Hotkeys settings before
            // starting the recorder.
            AddCommand(CommandRecordingSessionScreen, () =>
                                                                                 {
                                                                                     IoC.Resolve<ISettingsManager>().Get<Hotkeys>().RecordingOnHotkeyType = MouseProcessorTypes.FullScreen;
                                                                                     _recordingController.StartRecording();
                                                                                 });

            AddCommand(CommandRecordingSessionWindow, () =>
            { 
                IoC.Resolve<ISettingsManager>().Get<Hotkeys>().RecordingOnHotkeyType = MouseProcessorTypes.ActiveWindow;
                _recordingController.StartRecording();
            });

            AddCommand(CommandRecordingSessionRegion, () =>
            {
                IoC.Resolve<ISettingsManager>().Get<Hotkeys>().RecordingOnHotkeyType = MouseProcessorTypes.Region;
                _recordingController.StartRecording();
            });

            // Standalone commands take one capture without replacing any slide image; the
            // current-capture commands further down replace the selected slide's image instead.
            AddCommand(CommandRecordingStandaloneScreen, () => SingleCapture(CaptureType.Screen));
            AddCommand(CommandRecordingStandaloneWindow, () => SingleCapture(CaptureType.Window));
            AddCommand(CommandRecordingStandaloneRegion, () => SingleCapture(CaptureType.Region));

            AddCommand(CommandOpenDialog, () => { DialogContext dlg = _dialogService.GetDialog("test1"); 
                                                                 dlg.Open(null); } );
            // The initial enabled state comes from CanUndo or CanRedo at registration; afterwards
            // UpdateUndoRedo keeps it current after each undo, redo or history change.
            AddCommand(CommandUndo, () =>
                                         {
                                             _undoManager.Undo();
                                             UpdateUndoRedo();
                                         }, _undoManager.CanUndo, true);
            AddCommand(CommandRedo, () =>
                                         {
                                             _undoManager.Redo();
                                             UpdateUndoRedo();
                                         }, _undoManager.CanRedo, true);
            AddCommand(CommandExportGo, FileMenuGoExport);
            AddCommand(CommandShareGo, FileMenuGoShare);

            AddCommand(CommandCopyTo, DoCopyToClip);
            AddCommand(CommandSaveAs, DoImageSaveAs);
            AddCommand(CommandCurrentInsertFromClip, DoInsertFromClip);
            AddCommand(CommandCurrentInsertFromFile, DoInsertFromFile);
            AddCommand(CommandCurrentCaptureScreen, DoInsertScreen);
            AddCommand(CommandCurrentCaptureWindow, DoInsertWindow);
            AddCommand(CommandCurrentCaptureRegion, DoInsertRegion);
            AddCommand(CommandCurrentDeleteImage, DoDeleteImage);
            AddCommand(CommandShareImageShack, DoShareImageShack);
            AddCommand(CommandShareEmail, DoShareEmail);
            AddCommand(CommandToolsValidate, DoToolsValidate);
        }

        /// <summary>
        /// Force-closes the current document and then requests a new blank one, so clearing leaves
        /// an empty document open.
        /// </summary>
        private void DoClearHistory()
        {
            var doClose = new DoCloseMessage {Force = true};
            _messenger.Publish("msg.document.doclose", doClose);
            CreateBlankDocument();
        }

        /// <summary>
        /// Needs a selected slide; the command is disabled by RefreshCommandsState whenever there
        /// is no slide or no image path. The null path is published for undo before the path and
        /// all drawings are cleared.
        /// </summary>
        private void DoDeleteImage()
        {
            AddToUndoImageChange(Slide, null);
            Slide.Image.Path = null;
            Slide.Drawings.Clear();
            RefreshCommandsState();

        }

        /// <summary>
        /// Acts only when the clipboard holds an image and the selected slide has an image object;
        /// otherwise nothing happens and no notice is shown. The clipboard image is saved as a new
        /// temp png, and the slide is pointed at it.
        /// </summary>
        private void DoInsertFromClip()
        {
            var image = ClipboardHelper.GetObjectFromClipboard<Image>();

            if (image!=null)
            {
                if (Slide != null && Slide.Image != null)
                {
                    var path = _settings.Get<General>().GenerateTempFileName("", "png");
                    BitmapFile.SaveImage(path, image.ToBitmapSource());
                    AddToUndoImageChange(Slide, path);
                    Slide.Image.Path = path;
                    _messenger.Publish("msg.notification", new ApplicationNotificationMessage{Notification = Resources.MainPageViewModel_DoInsertFromClip_Image_on_slide_replaced});

                    RefreshCommandsState();
                }
            }
        }

        /// <summary>
        /// The chosen file is copied unchanged to a temp name ending in .png, so a jpg or gif keeps
        /// its original format under that extension. Any exception in the copy or the steps after
        /// it ends in the message box.
        /// </summary>
        private void DoInsertFromFile()
        {
            var dlg = new Microsoft.Win32.OpenFileDialog()
                          {
                              DefaultExt = ".png", 
                              Filter = "Image Files|*.jpg;*.gif;*.bmp;*.png;*.jpeg"
                          };
            if (dlg.ShowDialog() == true)
            {
                try
                {
                    var path = _settings.Get<General>().GenerateTempFileName("", "png");
                    File.Copy(dlg.FileName, path);
                    AddToUndoImageChange(Slide, path);
                    Slide.Image.Path = path;
                    _messenger.Publish("msg.notification", new ApplicationNotificationMessage { Notification = Resources.MainPageViewModel_DoInsertFromClip_Image_on_slide_replaced });
                    RefreshCommandsState();
                }
                catch
                {
                    MessageBox.Show(string.Format("File \"{0}\" failed to load as image.", Path.GetFileName(dlg.FileName)));
                }
            }
        }

        /// <summary>
        /// These three handlers differ only in the capture kind passed to SingleReplaceCapture.
        /// </summary>
        private void DoInsertScreen()
        {
            SingleReplaceCapture(CaptureType.Screen);
        }

        private void DoInsertWindow()
        {
            SingleReplaceCapture(CaptureType.Window);
        }

        private void DoInsertRegion()
        {
            SingleReplaceCapture(CaptureType.Region);
        }

        /// <summary>
        /// Renders the slide image with its drawings into the chosen file, then puts the file path,
        /// not the image, on the clipboard. Cancelling the dialog ends the method without
        /// rendering.
        /// </summary>
        private void DoImageSaveAs()
        {
            var dialog = new WinForms.SaveFileDialog();
            dialog.FileName = FileUtility.GenerateFileName(Slide.Title, "png");
            dialog.Filter = "png Image|*.png";
            if (dialog.ShowDialog() != WinForms.DialogResult.OK)
            {
                return;
            }

            ImageAnnotationsRenderer.Instance.RenderImage(Slide.Image.Path, dialog.FileName, Slide.Drawings);
            
            ClipboardHelper.CopyObjectToClipboard(dialog.FileName);
            _messenger.Publish("msg.notification", new ApplicationNotificationMessage { Notification = Resources.Image_was_successfully_saved__Path_was_copied_to_clipboard_ });
        }

        /// <summary>
        /// Renders the image with its drawings to a temp png and reads it back through a stream to
        /// put a Bitmap on the clipboard; the file stream is closed as soon as the Bitmap has been
        /// copied.
        /// </summary>
        private void DoCopyToClip()
        {
            if (Slide != null && Slide.Image != null)
            {
                var settings = IoC.Resolve<ISettingsManager>().Get<General>();
                var dest = settings.GenerateTempFileName("", "png");
                ImageAnnotationsRenderer.Instance.RenderImage(Slide.Image.Path, dest, Slide.Drawings);

                using (var fs = new FileStream(dest, FileMode.Open))
                {
                    ClipboardHelper.CopyObjectToClipboard(new Bitmap(fs));
                }

                _messenger.Publish("msg.notification", new ApplicationNotificationMessage { Notification = Resources.Image_was_copied_to_clipboard });
            }
        }

        /// <summary>
        /// Rendering and upload setup run on the calling thread, while the upload runs on the
        /// uploader's BackgroundWorker. The global busy begin message is published just before the
        /// worker starts, and the busy end message when it completes. On success the link is copied
        /// and opened. The catch covers only exceptions thrown before RunWorkerAsync returns;
        /// upload errors come back through LastError.
        /// </summary>
        private void DoShareImageShack()
        {
            try
            {
                var settings = IoC.Resolve<ISettingsManager>().Get<General>();
                var fileName = settings.GenerateTempFileName("", "png");
                ImageAnnotationsRenderer.Instance.RenderImage(Slide.Image.Path, fileName, Slide.Drawings);

                var uploader = new ShackUploader(new ShackAccount());
                uploader.SetupUpload(new SingleFileLocalPackage(fileName));

                WinForms.Application.DoEvents();

                uploader.BackgroundWorker.RunWorkerCompleted += (o, e) =>
                {
                    _messenger.Publish("msg.ui.globalbusyend");

                    // Pumps UI messages in 100 ms steps until the uploader's Wait reports that it
                    // has finished.
                    while (!uploader.Wait(100))
                        WinForms.Application.DoEvents();
                    
                    if (uploader.LastError == null)
                    {
                        ClipboardHelper.CopyObjectToClipboard(uploader.RemoteFilesPackage.PrimaryLink);
                        OSHelper.OpenUri(new Uri(uploader.RemoteFilesPackage.PrimaryLink));
                        _messenger.Publish("msg.notification", new ApplicationNotificationMessage {Notification = Resources.Image_was_successfully_uploaded__Link_was_copied_to_clipboard_});
                    }
                    else
                        _messenger.Publish("msg.notification", new ApplicationNotificationMessage { Notification = "Unfortunately system failed to upload to ImageShack." });
                };

                _messenger.Publish("msg.ui.globalbusybegin");
                uploader.BackgroundWorker.RunWorkerAsync();
            }
            catch (Exception)
            {
                MessageBox.Show("Error occurred while sharing to ImageShack. Please check you internet connection.", "Error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Unlike the other temp renders, this file name is built from the slide title; the email
        /// share then runs synchronously on the calling thread.
        /// </summary>
        private void DoShareEmail()
        {
            var settings = IoC.Resolve<ISettingsManager>().Get<General>();
            var fileName = settings.GenerateTempFileName(Slide.Title, "png");
            ImageAnnotationsRenderer.Instance.RenderImage(Slide.Image.Path, fileName, Slide.Drawings);

            var uploader = new EmailUploader();
            uploader.SetupUpload(new SingleFileLocalPackage(fileName));

            WinForms.Application.DoEvents();
            WinForms.Application.DoEvents();   

            uploader.DoShareSync();
        }


        #region Standalone Capturing

        /// <summary>
        /// Minimizes the main window, pumps messages and waits one second before a blocking
        /// capture, then restores the earlier window state. A null or empty path leaves the slide's
        /// image unchanged, but command states are refreshed either way.
        /// </summary>
        private void SingleReplaceCapture(CaptureType captureType)
        {
            // With no slide selected there is no image to replace.
            if (Slide == null)
                return;

            var state = Application.Current.MainWindow.WindowState;
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
            WinForms.Application.DoEvents();
            System.Threading.Thread.Sleep(1000);
            var path = Bobasoft.IoC.Resolve<IScreenshotCapture>().DoSynchronusCapture(captureType);
            
            if (!string.IsNullOrEmpty(path))
            {
                AddToUndoImageChange(Slide, path);
                Slide.Image.Path = path;
            }

            System.Threading.Thread.Sleep(100);
            WinForms.Application.DoEvents();
            Application.Current.MainWindow.WindowState = state;

            RefreshCommandsState();
        }

        /// <summary>
        /// Each image replacement in this class publishes this with the slide id and new path
        /// before assigning Slide.Image.Path; DoDeleteImage passes null for a removed image.
        /// </summary>
        private void AddToUndoImageChange(SlideModel slide, string newPath)
        {
            _messenger.Publish("msg.document.dochangedimage", new DoChangeImageMessage(slide.Id, newPath));
        }

        /// <summary>
        /// Same minimize, wait and restore sequence as SingleReplaceCapture, but it only starts the
        /// capture. The result is not handled here, and the window is restored as soon as
        /// InitiateSingleCapture returns.
        /// </summary>
        private void SingleCapture(CaptureType captureType)
        {
            var state = Application.Current.MainWindow.WindowState;
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
            WinForms.Application.DoEvents();
            System.Threading.Thread.Sleep(1000);
            Bobasoft.IoC.Resolve<IScreenshotCapture>().InitiateSingleCapture(captureType);
            System.Threading.Thread.Sleep(100);
            WinForms.Application.DoEvents();
            Application.Current.MainWindow.WindowState = state;
        }

        #endregion

        /// <summary>
        /// Mirrors the undo manager's CanUndo and CanRedo onto the Undo and Redo commands.
        /// </summary>
        private void UpdateUndoRedo()
        {
            ChangeCommandState(CommandUndo, _undoManager.CanUndo);
            ChangeCommandState(CommandRedo, _undoManager.CanRedo);
        }

        /// <summary>
        /// Asks, by message, for navigation to the file menu page with its export page selected.
        /// </summary>
        private void FileMenuGo()
        {
            _messenger.Publish("msg.uinav.gotofilemenu", new GoToFileMenuMessage(FileMenuPageType.Export));
        }

        private void FileMenuGoExport()
        {
            _messenger.Publish("msg.uinav.gotofilemenu", new GoToFileMenuMessage(FileMenuPageType.Export));
        }

        private void FileMenuGoShare()
        {
            _messenger.Publish("msg.uinav.gotofilemenu", new GoToFileMenuMessage(FileMenuPageType.Share));
        }

        /// <summary>
        /// Seeds the value keys with their start values; the capture types are stored as enum
        /// names, which OnCaptureChanged later parses back.
        /// </summary>
        protected void InitializeValues()
        {
            SetValue(ValueVersion, "1.0.0.1439");

            SetValue(ValueScale, 100.0);
            SetValue(ValueCanEdit, false);
            // The email share entry is visible according to EmailAccount.Enabled, as read once
            // here.
            SetValue(ValueShareEmailVisible, EmailAccount.Enabled);

            SetValue(ValueStatusText, string.Empty);
            SetValue(ValueStatusTooltip, string.Empty);
            SetValue(ValueStatusNotificatuion, string.Empty);

            var layout = _settings.Get<Layout>();
            
            SetValue(ValueRecordingType, layout.RecordingType.ToString());
            SetValue(ValueCapturingType, layout.CapturingType.ToString());
        }

        /// <summary>
        /// Counts only slides whose runtime type is exactly SlideModel. With slides [A, X, B],
        /// where X is a subclass and B is selected, the text shows position 2 of 2. If the selected
        /// slide is itself a subclass instance, IndexOf gives -1 and the position shows as 0.
        /// </summary>
        void UpdateStatusText()
        {
            if (Slide == null)
            {
                SetValue(ValueStatusText, string.Empty);
                SetValue(ValueStatusTooltip, string.Empty);
            }
            else
            {
                var slides = Slides.Where(s => !s.GetType().IsSubclassOf(typeof(SlideModel))).ToList();
                var text = string.Format(Resources.MainPage_StatusBar_SelectedSlide_0_1, slides.IndexOf(Slide) + 1, slides.Count);
                SetValue(ValueStatusText, text);
                SetValue(ValueStatusTooltip, text);                
            }
        }

        /// <summary>
        /// Empties the slide collection and the selection, both here and in Global.SelectedSlide,
        /// then blanks the status text.
        /// </summary>
        private void Clear()
        {
            Slides.Clear();
            Slide = null;
            Global.SelectedSlide = null;
            UpdateStatusText();
        }

        /// <summary>
        /// Starts with the pointer tool and the font and shape options saved in the Drawing
        /// settings. The PropertyChanged hook is attached before the model is published to
        /// DrawingOptions.
        /// </summary>
        protected void InitilizeDrawings()
        {
            var drawingSettings = _settings.Get<Drawing>();

            var drawingoptions = new DrawingOptionsModel
                                      {
                                          DrawingTool = DrawingTool.Pointer
                                      };
            drawingoptions.FontOptions.Map(drawingSettings.FontOptions);
            drawingoptions.ShapeOptions.Map(drawingSettings.ShapeOptions);

            drawingoptions.PropertyChanged += DrawingOptionsPropertyChanged;

            DrawingOptions = drawingoptions;
        }

        /// <summary>
        /// Saves the settings store on every property change raised by the drawing options model.
        /// </summary>
        void DrawingOptionsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            _settings.Save();
        }

        /// <summary>
        /// With no slide, notes are hidden and editing is off. With a slide, the stored notes
        /// setting is restored, editing is turned on and the slide is re-fitted in fit mode.
        /// RefreshCommandsState runs last and can turn ValueCanEdit back off when the slide has no
        /// image path.
        /// </summary>
        void OnSlideChanged()
        {
            if (Slide == null)
            {
                ShowNotes = false;
                SetValue(ValueCanEdit, false);
            }
            else
            {
                var layout = _settings.Get<Layout>();
                ShowNotes = layout.NotesShow;
                SetValue(ValueCanEdit, true);
                if (_isFitToWindow)
                {
                    DoFitSlideToWindow();
                }
            }

            Global.SelectedSlide = Slide;

            UpdateStatusText();
            RefreshCommandsState();
        }

        /// <summary>
        /// Image commands need a slide, an image object and a path, all non-null, while the notes
        /// toggle needs only a slide. Example: a selected slide whose Image.Path is null disables
        /// copy, save-as and delete, keeps notes enabled and sets ValueCanEdit to false.
        /// </summary>
        protected void RefreshCommandsState()
        {
            if (Slide == null || Slide.Image == null || Slide.Image.Path==null)
            {
                ChangeCommandState(CommandCopyTo, false, true);
                ChangeCommandState(CommandSaveAs, false, true);
                ChangeCommandState(CommandCurrentDeleteImage, false, true);
                SetValue(ValueCanEdit, false);

                if (Slide == null)
                {
                    ChangeCommandState(DoToggleNotes, false, true);
                }
                else
                {
                    ChangeCommandState(DoToggleNotes, true, true);                 
                }
            }
            else
            {
                ChangeCommandState(CommandCopyTo, true, true);
                ChangeCommandState(CommandSaveAs, true, true);
                ChangeCommandState(CommandCurrentDeleteImage, true, true);
                ChangeCommandState(DoToggleNotes, true, true);
                SetValue(ValueCanEdit, true);
            }
        }

        #endregion
    }
}
