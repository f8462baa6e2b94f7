namespace PD.Core.Input
{
    /// <summary>
    /// Global hotkeys are paused while no document is open.
    /// </summary>
    public interface IHotkeyController
    {
        void PauseHotkeyCapture();
        void ResumeHotkeyCapture();
    }
}
