namespace PD.Core.CoreMessages
{
    /// <summary>
    /// Messages about document content made outside the document: a captured screenshot becomes a slide.
    /// </summary>
    public static class Models
    {
        public const string NewSlide = "msg.core.newslide";

        public class NewSlideMessage
        {
            public global::PD.Core.Models.Slide Slide { get; set; }
        }
    }

    /// <summary>
    /// The recorder's state: a session goes Idle, Recording, then Stopped and back to Idle.
    /// </summary>
    public static class Recording
    {
        public const string RecorderStateChanged = "msg.core.recorderstatechanged";

        public enum RecorderState
        {
            Idle,
            Recording,
            Stopped
        }

        public class RecorderStateChangedMessage
        {
            public RecorderState NewState { get; set; }
            public RecorderState OldState { get; set; }
        }
    }

    public static class Screenchots
    {
        public const string ScreenshotCaptured = "msg.core.screenshotcaptured";

        public class ScreenshotCapturedMessage
        {
            /// <summary>
            /// The captured image file.
            /// </summary>
            public string Path { get; set; }
        }
    }
}
