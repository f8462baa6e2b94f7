/*
 * Turns the two navigation messages into page changes in the main window's frame. GoToFileMenu
 * picks a sub-page on the shared file menu page and then shows that page, while GoToMainPage shows
 * the shared main page. Both look up the frame's NavigationService on every call and do nothing
 * when it is null.
 */
using System;
using System.Windows.Navigation;
using PD.Core.Messaging;

namespace ProcessDocumentor.Metro
{
    public class UINavigationMessageListener : BaseMessageListener
    {
        public UINavigationMessageListener(IMessenger messenger) : base(messenger)
        { }

        protected override void Subscribe()
        {
            // Registers both handlers on the messenger given to the constructor, each under its
            // own key and message type.
            _messenger.Subscribe<Messages.UINavigation.GoToFileMenuMessage>(this,
                                                                            Messages.UINavigation.GoToFileMenu,
                                                                            GoToFileMenu);
            _messenger.Subscribe<Messages.UINavigation.GoToMainPageMessage>(this,
                                                                            Messages.UINavigation.GoToMainPage,
                                                                            GoToMainPage);
        }

        private void GoToFileMenu(Messages.UINavigation.GoToFileMenuMessage e)
        {
            var navigationService = GetNavigationService();
            if (navigationService != null)
            {
                var filemenu = Global.FileMenuPage;

                // The sub-page is chosen before the page is shown. A page type with no case here
                // leaves the file menu on whatever sub-page it already had.
                switch (e.Page)
                {
                    case FileMenuPageType.Info:
                        filemenu.GoToInfoPage();
                        break;
                    case FileMenuPageType.Open:
                        filemenu.GoToOpenPage();
                        break;
                    case FileMenuPageType.SaveAs:
                        filemenu.GoToSaveAsPage();
                        break;
                    case FileMenuPageType.Export:
                        filemenu.GoToExportPage();
                        break;
                    case FileMenuPageType.Share:
                        filemenu.GoToSharePage();
                        break;
                    case FileMenuPageType.Account:
                        filemenu.GoToAccountPage();
                        break;
                }

                // Object.Equals copes with a null Content. The assignment is skipped when the file
                // menu is already showing, so in that case only the sub-page switch takes effect.
                if (!Object.Equals(navigationService.Content, filemenu))
                    navigationService.Content = filemenu;
            }
        }

        private void GoToMainPage(Messages.UINavigation.GoToMainPageMessage e)
        {
            var navigationService = GetNavigationService();
            if (navigationService != null)
            {
                // Assigned every time, without the equality check used for the file menu.
                navigationService.Content = Global.MainPage;
            }
        }

        private static NavigationService GetNavigationService()
        {
            // Requires Application.Current.MainWindow to be a MainWindow instance, since the cast
            // throws for any other window type.
            return ((MainWindow)System.Windows.Application.Current.MainWindow).mainframe.NavigationService;
        }
    }
}
