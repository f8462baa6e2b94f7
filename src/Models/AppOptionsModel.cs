/*
 * Holds the application's options as a tree of bindable models. AppOptionsModel owns four section
 * models, and each section sets its own defaults in its constructor. HotkeyModel adds a snapshot
 * so that an edit to a key combination can be rolled back. The outer constructor creates the
 * sections once, and replacing one through its setter swaps the whole section object.
 */
using System;
using System.Windows.Input;
using Bobasoft;
using PD.Core.BaseImageOperations;
using PD.Core.HelperControllers;
using PD.Core.PDSettings;

namespace ProcessDocumentor.Metro.Models
{
    public class AppOptionsModel : ObservableObject
    {
        private GeneralModel _general;
        private HotkeysModel _hotkeys;
        private CapturingModel _capturing;
        private EditorModel _editor;

        public AppOptionsModel()
        {
            // Assigning through the properties rather than the fields routes the initial values
            // through SetProperty. Afterwards each section is non-null unless a caller later sets
            // it to null.
            General = new GeneralModel();
            Hotkeys = new HotkeysModel();
            Capturing = new CapturingModel();
            Editor = new EditorModel();
        }

        public GeneralModel General
        {
            get { return _general; }
            set { SetProperty(ref _general, value); }
        }

        public HotkeysModel Hotkeys
        {
            get { return _hotkeys; }
            set { SetProperty(ref _hotkeys, value); }
        }

        public CapturingModel Capturing
        {
            get { return _capturing; }
            set { SetProperty(ref _capturing, value); }
        }

        public EditorModel Editor
        {
            get { return _editor; }
            set { SetProperty(ref _editor, value); }
        }

        public class EditorModel : ObservableObject
        {
            private int _titleFontSize;
            private int _descriptionFontSize;

            public EditorModel()
            {
                // Default sizes are 20 for titles and 18 for descriptions. The setters accept any
                // int, including zero or negative values.
                TitleFontSize = 20;
                DescriptionFontSize = 18;
            }


            public int TitleFontSize
            {
                get { return _titleFontSize; }
                set { SetProperty(ref _titleFontSize, value); }
            }

            public int DescriptionFontSize
            {
                get { return _descriptionFontSize; }
                set { SetProperty(ref _descriptionFontSize, value);}
            }
        }

        public class CapturingModel : ObservableObject
        {
            private bool _blurExtendedEdges;
            private bool _openEditorAfterScreenshot;
            private bool _generateMouseClick;
            private int _leftClickCaptureDelay;
            private int _rightClickCaptureDelay;
            private bool _highlightCursor;

            public CapturingModel()
            {
                // The defaults turn on edge blurring, opening the editor after a screenshot,
                // generated mouse clicks and cursor highlighting, and set both click delays to 0.
                // The three OptionEntryModel entries are created here and have protected setters,
                // so callers change their contents rather than replacing them.
                ActiveWindowSize = new OptionEntryModel<int>();
                BlurExtendedEdges = true;
                OpenEditorAfterScreenshot = true;
                CaptureOnMouseUpAfterTimeout = new OptionEntryModel<int>();
                CaptureMouseWithKey = new OptionEntryModel<CaptureMouseModifierType, Key>(true, CaptureMouseModifierType.None, Key.LeftCtrl);
                GenerateMouseClick = true;
                LeftClickCaptureDelay = 0;
                RightClickCaptureDelay = 0;
                HighlightCursor = true;
            }

            public OptionEntryModel<int> ActiveWindowSize { get; protected set; }
            
            public bool BlurExtendedEdges
            {
                get { return _blurExtendedEdges; }
                set { SetProperty(ref _blurExtendedEdges, value); }
            }

            public bool OpenEditorAfterScreenshot
            {
                get { return _openEditorAfterScreenshot; }
                set { SetProperty(ref _openEditorAfterScreenshot, value); }
            }
            
            public OptionEntryModel<int> CaptureOnMouseUpAfterTimeout { get; protected set; }

            public OptionEntryModel<CaptureMouseModifierType, Key> CaptureMouseWithKey { get; protected set; }

            public bool GenerateMouseClick
            {
                get { return _generateMouseClick; }
                set { SetProperty(ref _generateMouseClick, value); }
            }

            /// <summary>
            /// There is no range check, so a negative delay is stored as given.
            /// </summary>
            public int LeftClickCaptureDelay
            {
                get { return _leftClickCaptureDelay; }
                set { SetProperty(ref _leftClickCaptureDelay, value); }
            }

            public int RightClickCaptureDelay
            {
                get { return _rightClickCaptureDelay; }
                set { SetProperty(ref _rightClickCaptureDelay, value); }
            }

            public bool HighlightCursor
            {
                get { return _highlightCursor; }
                set { SetProperty(ref _highlightCursor, value); }
            }
        }

        public class GeneralModel : ObservableObject
        {
            private bool _checkForUpdates;
            private bool _playSound;
            private bool _keepLastImages;
            private int _numberOfImagesToKeep;
            private bool _exitOnClose;

            public GeneralModel()
            {
                // The defaults turn on update checks, sound and exit on close, and keep ten
                // images. AutoSavePeriod comes from OptionEntryModel's parameterless constructor
                // and, like the capture entries, cannot be replaced from outside.
                CheckForUpdates = true;
                PlaySound = true;
                ExitOnClose = true;
                AutoSavePeriod = new OptionEntryModel<int>();
                KeepLastImages = true;
                NumberOfImagesToKeep = 10;
            }

            public bool CheckForUpdates
            {
                get { return _checkForUpdates; }
                set { SetProperty(ref _checkForUpdates, value); }
            }

            public bool PlaySound
            {
                get { return _playSound; }
                set { SetProperty(ref _playSound, value); }
            }

            public bool KeepLastImages
            {
                get { return _keepLastImages; }
                set { SetProperty(ref _keepLastImages, value); }
            }

            /// <summary>
            /// Stored independently of KeepLastImages: turning that flag off leaves this count as
            /// it was, 10 by default. The setter accepts any int.
            /// </summary>
            public int NumberOfImagesToKeep
            {
                get { return _numberOfImagesToKeep; }
                set { SetProperty(ref _numberOfImagesToKeep, value); }
            }

            public bool ExitOnClose
            {
                get { return _exitOnClose; }
                set { SetProperty(ref _exitOnClose, value); }
            }

            public OptionEntryModel<int> AutoSavePeriod { get; protected set; }
        }

        /// <summary>
        /// Models one key combination: three modifier flags plus a key, together with the
        /// IsRegistered and IsEditing flags. OperationName is a plain auto-property that does not
        /// go through SetProperty. The snapshot below captures only the modifiers and the key.
        /// </summary>
        public class HotkeyModel : ObservableObject
        {
            private bool _shift;
            private bool _alt;
            private bool _ctrl;
            private Key _key;
            private bool _isRegistered;
            private bool _isEditing;

            public string OperationName { get; set; }

            public bool Shift
            {
                get { return _shift; }
                set { SetProperty(ref _shift, value); }
            }

            public bool Alt
            {
                get { return _alt; }
                set { SetProperty(ref _alt, value); }
            }

            public bool Ctrl
            {
                get { return _ctrl; }
                set { SetProperty(ref _ctrl, value); }
            }

            public Key Key
            {
                get { return _key; }
                set { SetProperty(ref _key, value); }
            }

            public bool IsRegistered
            {
                get { return _isRegistered; }
                set { SetProperty(ref _isRegistered, value); }
            }

            public bool IsEditing
            {
                get { return _isEditing; }
                set { SetProperty(ref _isEditing, value); }
            }

            /// <summary>
            /// Null means no snapshot is held. The items are ordered Shift, Ctrl, Alt, Key, which
            /// differs from the order the properties are declared in. RememberState and RevertState
            /// must keep the same order, or the Ctrl and Alt flags would swap on revert.
            /// </summary>
            private Tuple<bool, bool, bool, Key> _state;

            /// <summary>
            /// Overwrites any earlier snapshot, so calling it twice keeps only the latest state.
            /// </summary>
            public void RememberState()
            {
                _state = new Tuple<bool, bool, bool, Key>(this.Shift, this.Ctrl, this.Alt, this.Key);
            }

            /// <summary>
            /// Restores the four values through their setters and then drops the snapshot, so a
            /// revert happens only once. A second call, or a call with no prior RememberState, does
            /// nothing. For example, remember Ctrl+S, change it to Alt+P, then revert, and the
            /// model shows Ctrl+S again.
            /// </summary>
            public void RevertState()
            {
                if (_state != null)
                {
                    this.Shift = _state.Item1;
                    this.Ctrl = _state.Item2;
                    this.Alt = _state.Item3;
                    this.Key = _state.Item4;

                    _state = null;
                }
            }

            /// <summary>
            /// Discards the snapshot without touching the current values, which keeps the edit, and
            /// a later RevertState then does nothing.
            /// </summary>
            public void ResetRememberedState()
            {
                _state = null;
            }
        }

        /// <summary>
        /// Unlike the other sections, this one has no constructor, so all four hotkeys are null
        /// until something assigns them.
        /// </summary>
        public class HotkeysModel : ObservableObject
        {
            private HotkeyModel _startSession;
            private HotkeyModel _captureRegion;
            private HotkeyModel _captureActiveWindow;
            private HotkeyModel _captureActiveScreen;

            public HotkeyModel StartSession
            {
                get { return _startSession; }
                set { SetProperty(ref _startSession, value); }
            }
            
            public HotkeyModel CaptureRegion
            {
                get { return _captureRegion; }
                set { SetProperty(ref _captureRegion, value); }
            }

            public HotkeyModel CaptureActiveWindow
            {
                get { return _captureActiveWindow; }
                set { SetProperty(ref _captureActiveWindow, value); }
            }

            public HotkeyModel CaptureActiveScreen
            {
                get { return _captureActiveScreen; }
                set { SetProperty(ref _captureActiveScreen, value); }
            }
        }
    }
}
