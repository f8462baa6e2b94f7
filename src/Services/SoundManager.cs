/*
 * Plays a notification sound through the Windows PlaySound API each time a screenshot-captured
 * message arrives, but only if the general settings allow it. The subscription is made in the
 * constructor, and Play can also be called directly.
 */
using System;
using System.Runtime.InteropServices;

using Bobasoft;

using PD.Common.Logging;
using static PD.Core.CoreMessages.Screenchots;
using PD.Core.Messaging;
using PD.Core.PDSettings;

namespace ProcessDocumentor.Metro.Services
{
    class SoundManager : ISoundManager
    {
        #region Dll imports

        /// <summary>
        /// These flags are combined in Play: SND_FILENAME makes the first argument a file path, and
        /// SND_ASYNC returns at once while the sound plays.
        /// </summary>
        public const int SND_ASYNC = 1;
        public const int SND_FILENAME = 131072;
        public const int SND_PURGE = 64;

        /// <summary>
        /// Play sound dll call
        /// </summary>
        /// <param name="fname">File name</param>
        /// <param name="mod">module</param>
        /// <param name="flag">flags</param>
        [DllImport("WinMM.dll", CharSet = CharSet.Unicode)]
        public static extern bool PlaySound(string fname, IntPtr mod, int flag);

        #endregion

        private const string FLASH = "Assets/sound1.wav";

        public SoundManager()
        {
            IMessenger messenger = IoC.Resolve<IMessenger>();
            messenger.Subscribe<ScreenshotCapturedMessage>(this, ScreenshotCaptured, message => Play());
        }

        public void Play()
        {
            // Requires AppSettings.General to be loaded; otherwise Get throws out of Play.
            ISettingsManager settingsManager = IoC.Resolve<ISettingsManager>();
            AppSettings.General generalSettings;
            generalSettings = settingsManager.Get<AppSettings.General>();
            if (generalSettings.PlaySound)
            {
                // Resolved against the program's folder, where the build copies Assets.
                Play(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FLASH));
            }
        }

        private static void Play(string fname)
        {
            try
            {
                // The catch logs exceptions raised by the call itself, such as the library failing
                // to load. A sound that cannot be played is reported only through the bool result.
                PlaySound(fname, IntPtr.Zero, (SND_ASYNC | SND_FILENAME));
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Warn("SoundManager.Play()");
                SystemLog.Instance.ErrorFormat("SoundMessageComponent::Play: Failed to play notification. Message: {0}, StackTrace: {1}", ex.Message, ex.StackTrace);
            }
        }
    }
}
