namespace PD.Core.Input
{
    public interface IRecordingController
    {
        /// <summary>
        /// Starts a session that captures a slide on every mouse click; does nothing while one runs.
        /// </summary>
        void StartRecording();

        void StopRecording();
    }
}
