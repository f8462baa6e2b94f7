/*
 * Page that pairs a FinishPageModel with the dialog navigation it is given, and whose close click
 * handler closes the dialog through that navigation.
 */
using System.Windows;
using System.Windows.Controls;
using PD.Core.DialogService;
using ProcessDocumentor.Metro.DialogService;

namespace ProcessDocumentor.Metro.Dialogs.AccountConnect
{
  /// <summary>
  /// Interaction logic for FinishPage.xaml
  /// </summary>
  public partial class FinishPage : DialogPage
  {
    public FinishPage(IDialogNavigation navigation)
    {
      InitializeComponent();
      Navigation = navigation;
      Model = new FinishPageModel();
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
      Navigation.Close();
    }
  }
}
