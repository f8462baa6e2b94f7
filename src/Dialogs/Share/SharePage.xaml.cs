/*
 * Code-behind for the share dialog page. After the XAML is initialized, it stores the navigation
 * service and attaches a new SharePageViewModel as the page's model.
 */
using PD.Core.DialogService;
using ProcessDocumentor.Metro.DialogService;

namespace ProcessDocumentor.Metro.Dialogs.Share
{
    /// <summary>
    /// Interaction logic for SharePage.xaml
    /// </summary>
    public partial class SharePage : DialogPage
    {
        public SharePage(IDialogNavigation navigation)
        {
            this.InitializeComponent();

            this.Navigation = navigation;
            this.Model = new SharePageViewModel();
        }
    }
}
