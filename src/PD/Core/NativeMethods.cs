/*
 * Declares the user32 and kernel32 entry points, message ids and flag values needed to register
 * global hotkeys, install a low-level mouse hook and find and measure windows. Callers pass these
 * constants straight to the imported functions.
 */
using System;
using System.Runtime.InteropServices;

namespace PD.Core
{
    /// <summary>
    /// The user32 calls behind global hotkeys, the mouse hook and window capture.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Message a window receives when one of its hotkeys from RegisterHotKey is pressed; MOD_*
        /// flags are OR-ed together into fsModifiers.
        /// </summary>
        public const int WM_HOTKEY = 0x0312;
        public const int WH_MOUSE_LL = 14;
        public const int WM_LBUTTONDOWN = 0x0201;
        public const int WM_LBUTTONUP = 0x0202;
        public const int WM_RBUTTONDOWN = 0x0204;
        public const int WM_RBUTTONUP = 0x0205;
        public const uint MOD_ALT = 1;
        public const uint MOD_CONTROL = 2;
        public const uint MOD_SHIFT = 4;
        /// <summary>
        /// Added to the modifiers, it stops a held key from sending repeated WM_HOTKEY messages.
        /// </summary>
        public const uint MOD_NOREPEAT = 0x4000;

        /// <summary>
        /// A delegate passed to SetWindowsHookEx must stay referenced for as long as the hook is
        /// installed, or the garbage collector can collect it while native code still calls it.
        /// </summary>
        public delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Sequential layout makes these structs match the native POINT and RECT, so they can be
        /// passed by value or as out parameters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a registration or hook install
        /// returned false or zero.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll")]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll")]
        public static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetModuleHandle(string lpModuleName);

        /// <summary>
        /// The high bit of the result, which makes the short negative, is set while the key is
        /// down.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern short GetAsyncKeyState(int vKey);

        [DllImport("user32.dll")]
        public static extern IntPtr WindowFromPoint(POINT point);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);
    }
}
