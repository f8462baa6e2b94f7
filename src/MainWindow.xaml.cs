using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Bobasoft;
using Bobasoft.Presentation.MVVM;
using PD.Core.Messaging;

namespace ProcessDocumentor.Metro
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : WindowBase
    {
        public MainWindow()
        {
            InitializeComponent();
            Model = new MainWindowViewModel();
            
            // The root is inset by 6 only while maximized.
            StateChanged += (sender, args) => Root.Margin = WindowState == WindowState.Maximized ? new Thickness(6) : new Thickness(0);
            
            // The page being left and the page arrived at are told through their models. Content
            // that is not a PageBase is skipped.
            mainframe.NavigationService.Navigating += (sender, args) =>
            {
                // The frame still shows the page being left; args.Content is the one arrived at.
                var page = mainframe.NavigationService.Content as PageBase;
                if (page != null)
                    page.Model.OnNavigatingFrom();
            };

            mainframe.NavigationService.Navigated += (sender, args) =>
            {
                var page = args.Content as PageBase;
                if (page != null)
                    page.Model.OnNavigatedTo();
            };
            // This is set after the handlers are attached so that the first navigation, to the
            // main page, is reported too.
            mainframe.Content = Global.MainPage;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The open document is closed first; backing out of its save prompt keeps the window.
            var msg = new Messages.Document.DoCloseMessage();
            IoC.Resolve<IMessenger>().Publish("msg.document.doclose", msg);
            e.Cancel = msg.Cancel;
        }

        /// <summary>
        /// The window has no system title bar: dragging the bar moves the window, a double click
        /// maximizes or restores it.
        /// </summary>
        private void OnTitleBarMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
                Model.Commands[MainWindowViewModel.CommandDoMaximizeRestore].Execute(null);
            else
                DragMove();
        }
    }
}
