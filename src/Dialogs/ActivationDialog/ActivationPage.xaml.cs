/*
 * Page that uses an ActivationPageViewModel as its model; the parameterless constructor leaves
 * Navigation unset, while the other stores the navigation it is given.
 */
using System.Windows.Controls;
using PD.Core.DialogService;
using ProcessDocumentor.Metro.DialogService;

namespace ProcessDocumentor.Metro.Dialogs.ActivationDialog
{
  /// <summary>
  /// Interaction logic for ActivationPage.xaml
  /// </summary>
  public partial class ActivationPage : DialogPage
  {
    public ActivationPage()
    {
      InitializeComponent();
      Model = new ActivationPageViewModel();
    }

    public ActivationPage(IDialogNavigation navigation)
    {
      InitializeComponent();
      Navigation = navigation;
      Model = new ActivationPageViewModel();
    }
  }
}
