/*
 * Selects what a capture takes: cursor's monitor, foreground window, or a dragged region.
 */
namespace PD.Core.Capture
{
    public enum CaptureType
    {
        Screen,
        Window,
        Region
    }
}
