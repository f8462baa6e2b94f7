/*
 * Code-behind for the input dialog. The default constructor creates the view model and makes the
 * application's main window the owner. The full constructor fills that model with the dialog's
 * texts, button set, options and callback. Keyboard focus moves to the input box the first time
 * its text changes, after which that handler detaches itself.
 */
using System;
using Bobasoft.Presentation;
using Bobasoft.Presentation.MVVM;
using PD.Core.UI;

namespace ProcessDocumentor.Metro.MessageBoxes
{
    public partial class MessageBoxInputWindow
    {
        public MessageBoxInputWindow()
        {
            InitializeComponent();
            Model = new MessageBoxInputWindowViewModel();
            Owner = System.Windows.Application.Current.MainWindow;
        }

        public MessageBoxInputWindow(string caption, string text, string input, PD.Core.UI.MessageBoxButton button, Func<string, MessageBoxResult, bool> callback, string topComment, MessageBoxOptions options)
            : this()
        {
            var m = (MessageBoxInputWindowViewModel) Model;
            m.Caption = caption;
            m.Text = text;
            m.Input = input;
            m.Button = button;
            m.Callback = callback;
            m.TopComment = topComment;
            m.Options = options;
            inputtext.TextChanged += OnTextChanged;
        }

        private void OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            inputtext.Focus();
            inputtext.TextChanged -= OnTextChanged;
        }

    }
}
