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

  }
}
