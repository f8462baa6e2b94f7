using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PD.Core.DialogService;
using ProcessDocumentor.Metro.DialogService;
using ProcessDocumentor.Metro.Models;

namespace ProcessDocumentor.Metro.Dialogs.AccountConnect
{
  /// <summary>
  /// Interaction logic for ConnectPage.xaml
  /// </summary>
  public partial class ConnectPage : DialogPage
  {
    /// <summary>
    /// The model is created after the navigation is assigned and replaces any model the XAML set
    /// up.
    /// </summary>
    public ConnectPage(IDialogNavigation navigation)
    {
      InitializeComponent();
      Navigation = navigation;
      Model = new ConnectPageModel();
    }

    /// <summary>
    /// A PasswordBox can't bind its password, so it is copied to the options here.
    /// </summary>
    private void OnPasswordChanged(object sender, RoutedEventArgs e)
    {
      var password = ((PasswordBox)sender).Password;
      var options = ((ConnectPageModel)Model).Options;
      if (options is AccountOptionsModel.EasyDita)
        ((AccountOptionsModel.EasyDita)options).Password = password;
      else if (options is AccountOptionsModel.Confluence)
        ((AccountOptionsModel.Confluence)options).Password = password;
    }

  }
}
