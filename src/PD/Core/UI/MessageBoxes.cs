/*
 * Declares the result, button and icon choices for message boxes and the contract of the service
 * that shows them. It also provides static shortcuts that resolve the registered service on every
 * call and pass it fixed buttons.
 */
using System;
using Bobasoft;

namespace PD.Core.UI
{
    public enum MessageBoxResult
    {
        Ok,
        /// <summary>
        /// OK shares Ok's value, so both spellings compare equal, and Cancel, Yes and No keep the
        /// values 1, 2 and 3.
        /// </summary>
        OK = Ok,
        Cancel,
        Yes,
        No
    }

    public enum MessageBoxButton
    {
        Ok,
        OkCancel,
        YesNo,
        YesNoCancel
    }

    public enum MessageBoxIcon
    {
        Information,
        Warning,
        Question,
        Error
    }

    public class MessageBoxOptions
    {
        public string OkButtonTitle { get; set; }
    }

    /// <summary>
    /// Shows message and input boxes; the program registers its WPF implementation.
    /// </summary>
    public interface IMessageBoxService
    {
        void ShowInput(string caption, string text, string input, MessageBoxButton button, Func<string, MessageBoxResult, bool> callback, string topComment, MessageBoxOptions options);

        void ShowMsg(string caption, string text, MessageBoxButton button, MessageBoxIcon icon, Action<MessageBoxResult> callback);
    }

    /// <summary>
    /// Shortcuts to the registered IMessageBoxService.
    /// </summary>
    public static class PDMessageBox
    {
        public static void Error(string caption, string text)
        {
            Show(caption, text, MessageBoxIcon.Error);
        }

        public static void Info(string caption, string text)
        {
            Show(caption, text, MessageBoxIcon.Information);
        }

        public static void Warning(string caption, string text)
        {
            Show(caption, text, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// The callback gets the typed text and the pressed button; returning true closes the box.
        /// </summary>
        public static void Input(string caption, string text, string input, Func<string, MessageBoxResult, bool> callback, string topComment, MessageBoxOptions options = null)
        {
            // The input box is given Ok and Cancel buttons, and a null options object is replaced
            // with an empty one, so the service gets no null options from here.
            IoC.Resolve<IMessageBoxService>().ShowInput(caption, text, input, MessageBoxButton.OkCancel, callback, topComment, options ?? new MessageBoxOptions());
        }

        private static void Show(string caption, string text, MessageBoxIcon icon)
        {
            // Plain messages show a single Ok button and pass a null callback, so the caller
            // learns nothing of how the box was closed.
            IoC.Resolve<IMessageBoxService>().ShowMsg(caption, text, MessageBoxButton.Ok, icon, null);
        }
    }
}
