using Bobasoft;
using PD.Core.Input;
using ProcessDocumentor.Metro.DialogService;

namespace ProcessDocumentor.Metro.Dialogs.Recording
{
    public class RecordingPageModel : DialogPageModel
    {
        public const string CommandStop = "recording.stop";

        /// <summary>
        /// Stopping publishes the Stopped state, on which the main page closes this dialog.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            this.AddCommand(CommandStop, () => IoC.Resolve<IRecordingController>().StopRecording());
        }
    }
}
