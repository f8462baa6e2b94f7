/*
 * Runs one ImageShack upload on a BackgroundWorker and signals its end through a ManualResetEvent.
 * The caller calls SetupUpload with the file package, then starts the worker. DoUpload clears the
 * previous outcome and uploads the file. It then stores either a RemotePackage holding the
 * returned link or the caught exception, and sets the event in finally, so Wait returns true only
 * after one of the two is in place.
 */
using System;
using System.ComponentModel;
using System.Threading;
using PD.Common.Logging;
using PD.Outputs.Local;

namespace PD.Outputs.Remote.ImageShack
{
    /// <summary>
    /// Uploads one image on its BackgroundWorker; the caller runs the worker, then reads
    /// LastError or RemoteFilesPackage.PrimaryLink.
    /// </summary>
    public class ShackUploader
    {
        private readonly ShackAccount _account;
        /// <summary>
        /// Starts unset; SetupUpload resets it before each upload and DoUpload sets it when the
        /// upload ends, so Wait blocks until the current upload is over.
        /// </summary>
        private readonly ManualResetEvent _done = new ManualResetEvent(false);
        private SingleFileLocalPackage _package;

        public ShackUploader(ShackAccount account)
        {
            _account = account;
            BackgroundWorker = new BackgroundWorker();
            BackgroundWorker.DoWork += DoUpload;
        }

        public BackgroundWorker BackgroundWorker { get; private set; }

        public Exception LastError { get; private set; }

        public RemotePackage RemoteFilesPackage { get; private set; }

        public void SetupUpload(SingleFileLocalPackage package)
        {
            _package = package;
            _done.Reset();
        }

        /// <summary>
        /// True once the upload has finished, with or without an error.
        /// </summary>
        public bool Wait(int milliseconds)
        {
            return _done.WaitOne(milliseconds);
        }

        private void DoUpload(object sender, DoWorkEventArgs e)
        {
            // Clears the last run's link and error, so a reused uploader never reports a stale
            // result.
            LastError = null;
            RemoteFilesPackage = null;
            try
            {
                RemoteFilesPackage = new RemotePackage { PrimaryLink = ImageShackServer.Upload(_account, _package.FilePath) };
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Warn("ShackUploader upload failed.");
                SystemLog.Instance.Error(ex);
                LastError = ex;
            }
            finally
            {
                _done.Set();
            }
        }
    }
}
