namespace PD.Core.HelperControllers
{
    /// <summary>
    /// Which modifier must be held for a mouse click to capture a screenshot.
    /// </summary>
    public enum CaptureMouseModifierType
    {
        None,
        Ctrl,
        Alt,
        Shift
    }
}
