/*
 * View model for the input dialog. It holds the caption, message text, user input, button set, a
 * comment shown above and the options, and each setter raises a change notification through
 * SetProperty. Initialize registers the ok and cancel commands. Both commands pass the current
 * input and the matching result to the callback, and they close the window only when the callback
 * returns true, so a caller can reject the input and keep the dialog open. In design mode the
 * constructor fills in sample values.
 */
using System;
using System.Diagnostics;
using System.Windows;
using Bobasoft.Presentation;
using Bobasoft.Presentation.MVVM;
using ProcessDocumentor.Metro.Helpers;

namespace ProcessDocumentor.Metro.MessageBoxes
{
    public class MessageBoxInputWindowViewModel : WindowModel
    {
        public const string CommandOk = "ok";
        public const string CommandCancel = "cancel";

        private string _caption;
        private string _text;
        private string _input;
        private PD.Core.UI.MessageBoxButton _button;
        private string _topComment;
        private PD.Core.UI.MessageBoxOptions _options;
        public MessageBoxInputWindowViewModel()
        {
            if (ClientEnvironment.IsInDesignMode)
            {
                InitializeDesignTime();
            }
        }

        public string Caption { get { return _caption; } set { SetProperty(ref _caption, value, "Caption"); } }
        public string Text
        {
            get { return _text; }
            set { SetProperty(ref _text, value, "Text"); }
        }
        public string Input
        {
            get { return _input; }
            set { SetProperty(ref _input, value, "Input");  }
        }
        public PD.Core.UI.MessageBoxButton Button
        {
            get { return _button; }
            set { SetProperty(ref _button, value, "Button"); }
        }
        public string TopComment
        {
            get { return _topComment; }
            set { SetProperty(ref _topComment, value, "TopComment");  }
        }
        public PD.Core.UI.MessageBoxOptions Options
        {
            get { return _options; }
            set { SetProperty(ref _options, value, "Options");  }
        }

        protected internal Func<string, PD.Core.UI.MessageBoxResult, bool> Callback { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            AddCommand(CommandOk, DoOk);
            AddCommand(CommandCancel, DoCancel);
        }

        private void DoOk()
        {
            // Callback must be set before a command runs; the window's full constructor sets it.
            if (Callback(Input, PD.Core.UI.MessageBoxResult.Ok))
            {
                Window.Close();
            }
        }

        private void DoCancel()
        {
            if (Callback(Input, PD.Core.UI.MessageBoxResult.Cancel))
            {
                Window.Close();
            }
        }

        /// <summary>
        /// Conditional("DEBUG") removes calls to this method from builds without the DEBUG symbol,
        /// so those builds show no sample values at design time.
        /// </summary>
        [Conditional("DEBUG")]
        private void InitializeDesignTime()
        {
            Caption = "caption";
            Text = "text";
            Button = PD.Core.UI.MessageBoxButton.OkCancel;
            TopComment = "To ensure compatibility with other tools quavaVo can only allow letters, numbers, underscores and dashes in folder names. Unallowed characters will be automatically removed, and spaces converted to underscores";
            Options = new PD.Core.UI.MessageBoxOptions();
        }
    }
}
