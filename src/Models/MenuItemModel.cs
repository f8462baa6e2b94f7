/*
 * Plain data for one menu entry: label, command with argument, and shortcut text.
 */
using System.Windows.Input;

namespace ProcessDocumentor.Metro.Models
{
    public class MenuItemModel
    {
        public string Header { get; set; }
        public ICommand Command { get; set; }
        public object Argument { get; set; }
        public string InputGestureText { get; set; }
    }
}
