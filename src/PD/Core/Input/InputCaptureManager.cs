/*
 * Starts and stops recording sessions and serves global hotkeys. A session moves the state from
 * Idle to Recording, may ask for a region, then hooks the mouse; each click that qualifies
 * schedules CaptureStep on a delayed task, which captures one slide if the state is still
 * Recording. StopRecording unhooks and steps the state through Stopped back to Idle, and
 * ChangeState publishes each step. Hotkeys live on a message-only window, created on first
 * registration, whose WM_HOTKEY messages OnHotkey turns into a session toggle or a single capture.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Interop;
using Bobasoft;
using PD.Common.Logging;
using PD.Core.Capture;
using PD.Core.HelperControllers;
using PD.Core.Messaging;
using PD.Core.PDSettings;
using static PD.Core.CoreMessages.Recording;

namespace PD.Core.Input
{
    /// <summary>
    /// Global hotkeys (a message-only window) and recording sessions (a low-level mouse hook).
    /// The state machine and its messages touch no WPF or Windows Forms type; the Windows parts
    /// sit in their own methods.
    /// </summary>
    public class InputCaptureManager : IRecordingController, IHotkeyController
    {
        /// <summary>
        /// Hotkey ids given to RegisterHotKey and returned in the WM_HOTKEY wParam;
        /// UnregisterHotkeys walks every id from the first to the last, so they must stay
        /// consecutive.
        /// </summary>
        private const int StartStopSessionId = 1;
        private const int CaptureRegionId = 2;
        private const int CaptureActiveScreenId = 3;
        private const int CaptureActiveWindowId = 4;

        private readonly IMessenger _messenger;
        /// <summary>
        /// _stateLock guards the compare-and-set of _state; _captureLock makes delayed captures run
        /// one at a time.
        /// </summary>
        private readonly object _stateLock = new object();
        private readonly object _captureLock = new object();
        private RecorderState _state = RecorderState.Idle;
        private bool _hotkeysPaused;
        /// <summary>
        /// Keeps the message-only window alive; it is created once and reused across pause and
        /// resume.
        /// </summary>
        private IDisposable _hotkeyWindow;
        private IntPtr _hotkeyHandle;
        private IntPtr _mouseHook;
        /// <summary>
        /// Holds the hook delegate so the garbage collector cannot collect it while Windows still
        /// calls it through the native pointer.
        /// </summary>
        private NativeMethods.HookProc _mouseHookProc;
        /// <summary>
        /// The fixed rectangle of a Region session, or null to capture by type on each click.
        /// </summary>
        private Rectangle? _region;
        private DateTime _buttonDownAt;

        public InputCaptureManager()
        {
            _messenger = IoC.Resolve<IMessenger>();
        }

        #region Recording

        public void StartRecording()
        {
            // Recording is published before the region is chosen, so a cancelled selection still
            // sends Idle to Recording, then Recording to Stopped and Stopped to Idle.
            if (!ChangeState(RecorderState.Recording))
                return;

            _region = null;
            if (IoC.Resolve<ISettingsManager>().Get<AppSettings.Hotkeys>().RecordingOnHotkeyType == MouseProcessorTypes.Region)
            {
                // The region is chosen once, after the main window has gone, and every click captures it.
                _region = IoC.Resolve<IScreenshotCapture>().SelectRegion();
                if (!_region.HasValue)
                {
                    StopRecording();
                    return;
                }
            }

            InstallMouseHook();
        }

        public void StopRecording()
        {
            // Acts only from Recording; from Idle or Stopped, repeated calls have no effect.
            if (_state != RecorderState.Recording)
                return;

            // Once unhooked, no new click schedules a capture; a capture that is already scheduled
            // still checks the state in CaptureStep.
            RemoveMouseHook();
            ChangeState(RecorderState.Stopped);
            ChangeState(RecorderState.Idle);
        }

        /// <summary>
        /// Publishes RecorderStateChanged when the state really changes; false when it was already so.
        /// </summary>
        internal bool ChangeState(RecorderState newState)
        {
            RecorderState oldState;
            // Only the compare-and-set is locked; the message is published after the lock is
            // released, so subscribers never run while it is held.
            lock (_stateLock)
            {
                if (_state == newState)
                    return false;

                oldState = _state;
                _state = newState;
            }

            _messenger.Publish(RecorderStateChanged, new RecorderStateChangedMessage { NewState = newState, OldState = oldState });
            return true;
        }

        private void CaptureStep()
        {
            lock (_captureLock)
            {
                // Checked again under the lock because the capture runs after the click's delay,
                // and by then the session may have stopped.
                if (_state != RecorderState.Recording)
                    return;

                try
                {
                    var capture = IoC.Resolve<IScreenshotCapture>();
                    var type = IoC.Resolve<ISettingsManager>().Get<AppSettings.Hotkeys>().RecordingOnHotkeyType;
                    // With a session region every click captures that region; otherwise
                    // ActiveWindow captures the foreground window and any other type captures the
                    // monitor under the cursor.
                    capture.AddSlide(_region.HasValue
                                         ? capture.DoSynchronusCapture(_region.Value)
                                         : capture.DoSynchronusCapture(type == MouseProcessorTypes.ActiveWindow ? CaptureType.Window : CaptureType.Screen));
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed, so one failed capture leaves the session
                    // running.
                    SystemLog.Instance.Warn("InputCaptureManager.CaptureStep()");
                    SystemLog.Instance.Error(ex);
                }
            }
        }

        private void InstallMouseHook()
        {
            _mouseHookProc = MouseHookProc;
            _mouseHook = NativeMethods.SetWindowsHookEx(NativeMethods.WH_MOUSE_LL, _mouseHookProc, NativeMethods.GetModuleHandle(null), 0);
            if (_mouseHook == IntPtr.Zero)
            {
                SystemLog.Instance.WarnFormat("Mouse hook failed, error {0}.", Marshal.GetLastWin32Error());
                // Without a hook no click would ever capture, so the session ends at once.
                StopRecording();
            }
        }

        private void RemoveMouseHook()
        {
            if (_mouseHook == IntPtr.Zero)
                return;

            NativeMethods.UnhookWindowsHookEx(_mouseHook);
            _mouseHook = IntPtr.Zero;
        }

        /// <summary>
        /// Runs on the UI thread for every mouse event: it only schedules the capture and returns.
        /// </summary>
        private IntPtr MouseHookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                var message = wParam.ToInt32();
                // Only left and right down and up events reach OnMouseButton; moves, the wheel and
                // other buttons are ignored.
                var right = message == NativeMethods.WM_RBUTTONDOWN || message == NativeMethods.WM_RBUTTONUP;
                var down = message == NativeMethods.WM_LBUTTONDOWN || message == NativeMethods.WM_RBUTTONDOWN;
                var up = message == NativeMethods.WM_LBUTTONUP || message == NativeMethods.WM_RBUTTONUP;
                // lParam points at the low-level mouse structure, whose first field is the screen
                // point, so reading a POINT from it gives the click position.
                if (down || up)
                    OnMouseButton(down, right, Marshal.PtrToStructure<NativeMethods.POINT>(lParam));
            }

            return NativeMethods.CallNextHookEx(_mouseHook, nCode, wParam, lParam);
        }

        /// <summary>
        /// A click captures after the button's delay. With CaptureOnMouseUpAfterTimeout on, the
        /// capture waits for the release, and a button held past the timeout captures at once.
        /// Clicks on this program's own windows (the stop window) and clicks without the chosen
        /// modifier are skipped.
        /// </summary>
        private void OnMouseButton(bool down, bool right, NativeMethods.POINT point)
        {
            uint processId;
            NativeMethods.GetWindowThreadProcessId(NativeMethods.WindowFromPoint(point), out processId);
            if (processId == (uint)Environment.ProcessId)
                return;

            var capturing = IoC.Resolve<ISettingsManager>().Get<AppSettings.Capturing>();
            var withKey = capturing.CaptureMouseWithKey;
            // When the modifier setting is on with a real modifier, a click without that key held
            // is skipped; None lets any click count.
            if (withKey.IsChecked && withKey.Value1 != CaptureMouseModifierType.None && !IsModifierDown(withKey.Value1))
                return;

            var delay = right ? capturing.RightClickCaptureDelay : capturing.LeftClickCaptureDelay;
            var onMouseUp = capturing.CaptureOnMouseUpAfterTimeout;
            // Without the mouse-up option, the capture is scheduled on the press and the release
            // is ignored; with it, the press only records the time.
            if (down)
            {
                _buttonDownAt = DateTime.Now;
                if (onMouseUp.IsChecked)
                    return;
            }
            else
            {
                if (!onMouseUp.IsChecked)
                    return;
                // Example with a timeout of 500 ms: released after 700 ms, the capture runs at
                // once; released after 300 ms, it waits the button's delay.
                if ((DateTime.Now - _buttonDownAt).TotalMilliseconds >= onMouseUp.Value)
                    delay = 0;
            }

            // Negative delays become zero; ContinueWith runs CaptureStep on the thread pool after
            // the wait.
            Task.Delay(Math.Max(delay, 0)).ContinueWith(t => CaptureStep());
        }

        private static bool IsModifierDown(CaptureMouseModifierType modifier)
        {
            // Ctrl maps to key code 0x11, Alt to 0x12 and anything else to 0x10; the caller never
            // passes None.
            var key = modifier == CaptureMouseModifierType.Ctrl ? 0x11 : modifier == CaptureMouseModifierType.Alt ? 0x12 : 0x10;
            // The high bit of the GetAsyncKeyState result is set while the key is down at the time
            // of the call.
            return (NativeMethods.GetAsyncKeyState(key) & 0x8000) != 0;
        }

        #endregion

        #region Hotkeys

        /// <summary>
        /// Registers the hotkeys of AppSettings.Hotkeys again, as they are now.
        /// </summary>
        public void RefreshHotkeys()
        {
            // Unregistering first drops a hotkey whose key was cleared; RegisterHotkey skips
            // Key.None, so the old registration would otherwise stay in place.
            UnregisterHotkeys();
            if (!_hotkeysPaused)
                RegisterHotkeys();
        }

        public void PauseHotkeyCapture()
        {
            // While paused, RefreshHotkeys only unregisters, so changed settings stay unregistered
            // until resume.
            _hotkeysPaused = true;
            UnregisterHotkeys();
        }

        public void ResumeHotkeyCapture()
        {
            _hotkeysPaused = false;
            RefreshHotkeys();
        }

        private void RegisterHotkeys()
        {
            if (_hotkeyWindow == null)
            {
                // A message-only window (parent HWND_MESSAGE) on the UI thread receives WM_HOTKEY.
                var source = new HwndSource(new HwndSourceParameters("PD.Hotkeys") { ParentWindow = new IntPtr(-3), WindowStyle = 0 });
                source.AddHook(HotkeyWndProc);
                _hotkeyWindow = source;
                _hotkeyHandle = source.Handle;
            }

            var hotkeys = IoC.Resolve<ISettingsManager>().Get<AppSettings.Hotkeys>();
            RegisterHotkey(StartStopSessionId, hotkeys.StartStopSession);
            RegisterHotkey(CaptureRegionId, hotkeys.CaptureRegion);
            RegisterHotkey(CaptureActiveScreenId, hotkeys.CaptureActiveScreen);
            RegisterHotkey(CaptureActiveWindowId, hotkeys.CaptureActiveWindow);
        }

        private void RegisterHotkey(int id, Hotkey hotkey)
        {
            if (hotkey == null || hotkey.Key == Key.None)
                return;

            // MOD_NOREPEAT stops a held key from sending WM_HOTKEY again and again; the WPF Key is
            // converted to a virtual-key code.
            var modifiers = NativeMethods.MOD_NOREPEAT
                            | (hotkey.Alt ? NativeMethods.MOD_ALT : 0)
                            | (hotkey.Ctrl ? NativeMethods.MOD_CONTROL : 0)
                            | (hotkey.Shift ? NativeMethods.MOD_SHIFT : 0);
            // A key that another program holds is only logged, and the remaining hotkeys are still
            // registered.
            if (!NativeMethods.RegisterHotKey(_hotkeyHandle, id, modifiers, (uint)KeyInterop.VirtualKeyFromKey(hotkey.Key)))
                SystemLog.Instance.WarnFormat("Hotkey {0} is taken by another program (error {1}).", hotkey.Key, Marshal.GetLastWin32Error());
        }

        private void UnregisterHotkeys()
        {
            if (_hotkeyHandle == IntPtr.Zero)
                return;

            for (var id = StartStopSessionId; id <= CaptureActiveWindowId; id++)
            {
                NativeMethods.UnregisterHotKey(_hotkeyHandle, id);
            }
        }

        private IntPtr HotkeyWndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == NativeMethods.WM_HOTKEY)
            {
                handled = true;
                OnHotkey(wParam.ToInt32());
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// A capture hotkey adds one slide, then brings the editor up when OpenEditorAfterScreenshot is on.
        /// </summary>
        private void OnHotkey(int id)
        {
            try
            {
                if (id == StartStopSessionId)
                {
                    // Any state other than Idle leads to a stop; StopRecording itself ignores a
                    // call made outside Recording.
                    if (_state == RecorderState.Idle)
                        StartRecording();
                    else
                        StopRecording();
                    return;
                }

                // CaptureActiveScreenId, and any other id, falls through to a capture of the
                // monitor under the cursor.
                var type = id == CaptureRegionId ? CaptureType.Region : id == CaptureActiveWindowId ? CaptureType.Window : CaptureType.Screen;
                IoC.Resolve<IScreenshotCapture>().InitiateSingleCapture(type);

                // The editor is raised only between sessions, so single captures taken during a
                // recording leave the main window where it is.
                if (_state == RecorderState.Idle && IoC.Resolve<ISettingsManager>().Get<AppSettings.Capturing>().OpenEditorAfterScreenshot)
                {
                    var window = System.Windows.Application.Current.MainWindow;
                    if (window.WindowState == System.Windows.WindowState.Minimized)
                        window.WindowState = System.Windows.WindowState.Normal;
                    window.Activate();
                }
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Warn("InputCaptureManager.OnHotkey()");
                SystemLog.Instance.Error(ex);
            }
        }

        #endregion
    }
}
