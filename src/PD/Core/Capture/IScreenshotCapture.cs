using System.Drawing;

namespace PD.Core.Capture
{
    public interface IScreenshotCapture
    {
        /// <summary>
        /// Captures into a new png in the temp folder; null when nothing was captured (a region
        /// selection cancelled, a failure).
        /// </summary>
        string DoSynchronusCapture(CaptureType captureType);

        /// <summary>
        /// Captures a fixed rectangle of the screen, in screen coordinates.
        /// </summary>
        string DoSynchronusCapture(Rectangle region);

        /// <summary>
        /// Lets the user drag a rectangle over the screen; null when cancelled.
        /// </summary>
        Rectangle? SelectRegion();

        /// <summary>
        /// Captures and adds the image to the document as a new slide.
        /// </summary>
        void InitiateSingleCapture(CaptureType captureType);

        /// <summary>
        /// Adds a captured image as a new slide: publishes ScreenshotCaptured and NewSlide. A null
        /// path adds nothing.
        /// </summary>
        void AddSlide(string imagePath);
    }
}
