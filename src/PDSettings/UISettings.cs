using System;
using System.Windows;
using PD.Controls;
using PD.Core.Capture;
using PD.Core.PDSettings;

namespace ProcessDocumentor.Metro.PDSettings
{
    /// <summary>
    /// Groups the serializable UI settings sections; each has defaults set in its constructor.
    /// </summary>
    public static class UISettings
    {
        /// <summary>
        /// Remembers the last template chosen per export format so the next export preselects it.
        /// </summary>
        [Serializable]
        public class Exporting : ISettings
        {
            /// <summary>
            /// Gets or sets the name of the last word template.
            /// </summary>
            /// <value>The name of the last word template.</value>
            public string LastWordTemplateName { get; set; }
            /// <summary>
            /// Gets or sets the name of the last PDF template.
            /// </summary>
            /// <value>The name of the last PDF template.</value>
            public string LastPdfTemplateName { get; set; }

            /// <summary>
            /// Gets or sets the name of the last HTML template.
            /// </summary>
            /// <value>The name of the last HTML template.</value>
            public string LastHtmlTemplateName { get; set; }

            /// <summary>
            /// Gets or sets the name of the last xml template.
            /// </summary>
            /// <value>The name of the last xml template.</value>
            public string LastXmlTemplateName { get; set; }

            public string LastDitaTemplateName { get; set; }

            public string LastConfluenceTemplateName { get; set; }
        }

        [Serializable]
        public class Drawing : ISettings
        {
            /// <summary>
            /// Defaults apply when no saved drawing settings exist.
            /// </summary>
            public Drawing()
            {
                ShapeOptions = ShapeOptions.Default;
                FontOptions = FontOptions.Default;
            }

            public ShapeOptions ShapeOptions { get; set; } 
            public FontOptions FontOptions { get; set; }
        }

        [Serializable]
        public class Editor : ISettings
        {
            public Editor()
            {
                // Default font sizes, title larger than description; values are taken as whole
                // numbers.
                TitleFontSize = 20;
                DescriptionFontSize = 18;
            }

            public int TitleFontSize { get; set; }
            public int DescriptionFontSize { get; set; }
        }

        [Serializable]
        public class Layout : ISettings
        {
            // The WPF values are kept as object, so SettingsManager.Load, which names this type,
            // runs without WPF (as on the test machines).
            private object _stopRecordingWindowPosition;
            private object _mainWindowSize;
            private object _mainWindowState;

            /// <summary>
            /// Defaults for first run: small offset for the stop-recording window, notes panel
            /// shown at 80 units, main window normal at 1000 by 600.
            /// </summary>
            public Layout()
            {
                StopRecordingWindowPosition = new Point(100, 100);
                NotesHeight = 80;
                NotesShow = true;
                MainWindowState = WindowState.Normal;
                MainWindowSize = new Size(1000, 600);
            }

            public Point StopRecordingWindowPosition
            {
                get { return (Point)_stopRecordingWindowPosition; }
                set { _stopRecordingWindowPosition = value; }
            }

            public Size MainWindowSize
            {
                get { return (Size)_mainWindowSize; }
                set { _mainWindowSize = value; }
            }

            public WindowState MainWindowState
            {
                get { return (WindowState)_mainWindowState; }
                set { _mainWindowState = value; }
            }

            public double NotesHeight { get; set; }
            public Boolean NotesShow { get; set; }
            /// <summary>
            /// No default is set, so both capture types start as CaptureType's zero value.
            /// </summary>
            public CaptureType RecordingType { get; set; }
            public CaptureType CapturingType { get; set; }
        }
    }
}
