/*
 * Builds the recording dialog's page and gives it a RecordingPageModel.
 */
using PD.Core.DialogService;
using ProcessDocumentor.Metro.DialogService;

namespace ProcessDocumentor.Metro.Dialogs.Recording
{
    /// <summary>
    /// Interaction logic for RecordingPage.xaml
    /// </summary>
    public partial class RecordingPage : DialogPage
    {
        public RecordingPage(IDialogNavigation navigation)
        {
            this.InitializeComponent();

            // Navigation is set before Model, so the model receives this navigation when it is
            // assigned.
            this.Navigation = navigation;
            this.Model = new RecordingPageModel();
        }
    }
}
