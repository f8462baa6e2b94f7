/*
 * Reports whether either Ctrl or either Shift key is down, by polling keyboard state at call time.
 */
using System.Windows.Input;

namespace ProcessDocumentor.Metro.Helpers
{
    public static class KeyboardHelper
    {
        public static bool IsCtrlKeyDown()
        {
            return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        }

        public static bool IsShiftKeyDown()
        {
            return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        }
    }
}
