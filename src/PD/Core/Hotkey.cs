using System;
using System.Windows.Input;

namespace PD.Core
{
    /// <summary>
    /// A key with its modifiers. The key is stored as its number, so the settings that hold
    /// hotkeys can be created without WPF (as on the test machines).
    /// </summary>
    [Serializable]
    public class Hotkey
    {
        private int _key;

        internal Hotkey(bool ctrl, bool alt, bool shift, int key)
        {
            Ctrl = ctrl;
            Alt = alt;
            Shift = shift;
            _key = key;
        }

        public bool Alt { get; set; }
        public bool Ctrl { get; set; }
        public bool Shift { get; set; }
        public Key Key
        {
            get { return (Key)_key; }
            set { _key = (int)value; }
        }
    }
}
