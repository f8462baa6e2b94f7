/*
 * Implements the message box service on top of WPF. ShowInput opens the custom input window
 * modally, while ShowMsg uses the standard WPF message box. MessageBoxMapping translates the
 * service's button, icon and result enums to and from the WPF ones. ShowInput blocks until the
 * window closes and returns nothing, so the answer reaches the caller only through the callback.
 */
using System;
using System.Windows;
using PD.Core.UI;
using MessageBoxButton = System.Windows.MessageBoxButton;

namespace ProcessDocumentor.Metro.MessageBoxes
{
    public class MessageBoxService : IMessageBoxService
    {
        public void ShowInput(string caption, string text, string input, PD.Core.UI.MessageBoxButton button, Func<string, PD.Core.UI.MessageBoxResult, bool> callback, string topComment, PD.Core.UI.MessageBoxOptions options)
        {
            var win = new MessageBoxInputWindow(caption, text, input, button, callback, topComment, options);

            win.ShowDialog();

        }

        public void ShowMsg(string caption, string text, PD.Core.UI.MessageBoxButton button, PD.Core.UI.MessageBoxIcon icon, Action<PD.Core.UI.MessageBoxResult> callback)
        {
            var result = MessageBox.Show(text, caption, MessageBoxMapping.Map(button), MessageBoxMapping.Map(icon));
            // Unlike in ShowInput, the callback is optional here, and the box is shown either way.
            if (callback != null)
                callback(result.Map());
        }
    }

    public static class MessageBoxMapping
    {
        public static MessageBoxButton Map(this PD.Core.UI.MessageBoxButton value)
        {
            switch (value)
            {
                case PD.Core.UI.MessageBoxButton.Ok: return MessageBoxButton.OK;
                case PD.Core.UI.MessageBoxButton.OkCancel: return MessageBoxButton.OKCancel;
                case PD.Core.UI.MessageBoxButton.YesNo: return MessageBoxButton.YesNo;
                case PD.Core.UI.MessageBoxButton.YesNoCancel: return MessageBoxButton.YesNoCancel;
                // Unknown button values fall back to a single OK button.
                default: return MessageBoxButton.OK;
            }
        }

        public static MessageBoxImage Map(this PD.Core.UI.MessageBoxIcon value)
        {
            switch (value)
            {
                // Asterisk and Hand are the WPF aliases of Information and Error. Unknown icons
                // show no image.
                case PD.Core.UI.MessageBoxIcon.Information: return MessageBoxImage.Asterisk;
                case PD.Core.UI.MessageBoxIcon.Warning: return MessageBoxImage.Exclamation;
                case PD.Core.UI.MessageBoxIcon.Question: return MessageBoxImage.Question;
                case PD.Core.UI.MessageBoxIcon.Error: return MessageBoxImage.Hand;
                default: return MessageBoxImage.None;
            }
        }

        public static PD.Core.UI.MessageBoxResult Map(this System.Windows.MessageBoxResult value)
        {
            switch (value)
            {
                case System.Windows.MessageBoxResult.Yes: return PD.Core.UI.MessageBoxResult.Yes;
                case System.Windows.MessageBoxResult.No: return PD.Core.UI.MessageBoxResult.No;
                case System.Windows.MessageBoxResult.Cancel: return PD.Core.UI.MessageBoxResult.Cancel;
                // Any result other than Yes, No or Cancel, including OK and None, becomes Ok.
                default: return PD.Core.UI.MessageBoxResult.Ok;
            }
        }
    }
}
