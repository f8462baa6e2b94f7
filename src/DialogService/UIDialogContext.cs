using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PD.Core.DialogService;

namespace ProcessDocumentor.Metro.DialogService
{
    /// <summary>
    /// One opening of a dialog: its window (the IDialog type) and its pages, built in order, shown one
    /// at a time as the window's content.
    /// </summary>
    public class UIDialogContext : DialogContext, IDialogNavigation
    {
        private readonly Window _window;
        private readonly List<DialogPage> _pages;
        private int _index;
        private bool _closed;

        public UIDialogContext(string name, Type dialogType, IEnumerable<Type> pages)
        {
            Name = name;
            _window = (Window)Activator.CreateInstance(dialogType);
            _window.Closed += (s, e) =>
            {
                _closed = true;
                IsOpen = false;
            };
            _pages = pages.Select(p => (DialogPage)Activator.CreateInstance(p, this)).ToList();
        }

        public override void Open(NavigationContext context)
        {
            ShowPage(0, context);
            if (_closed)
                return;
            IsOpen = true;
            _window.Show();
        }

        /// <summary>
        /// Blocks until the dialog closes; the dialog is owned by the main window when there is one.
        /// </summary>
        public override void OpenModal(NavigationContext context)
        {
            var owner = Application.Current != null ? Application.Current.MainWindow : null;
            if (owner != null && owner != _window && owner.IsVisible)
                _window.Owner = owner;

            ShowPage(0, context);
            if (_closed)
                return;
            IsOpen = true;
            _window.ShowDialog();
        }

        /// <summary>
        /// Moves to the next page; past the last page the dialog closes.
        /// </summary>
        public void GoForward(NavigationContext context)
        {
            if (_index + 1 < _pages.Count)
                ShowPage(_index + 1, context);
            else
                Close();
        }

        public override void Close()
        {
            if (_closed)
                return;
            _closed = true;
            IsOpen = false;
            _window.Close();
        }

        public void Close(NavigationContext context)
        {
            Close();
        }

        private void ShowPage(int index, NavigationContext context)
        {
            _index = index;
            var page = _pages[index];
            _window.Content = page;
            if (page.Model != null)
                page.Model.OnNavigatedTo(context ?? new NavigationContext(null));
        }
    }
}
