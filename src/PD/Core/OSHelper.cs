/*
 * Hands links and mail addresses to the shell's default handler, and logs any failure instead of
 * letting it reach the caller.
 */
using System;
using System.Diagnostics;
using PD.Common.Logging;

namespace PD.Core
{
    /// <summary>
    /// Opens links and mailto: addresses in the user's default programs.
    /// </summary>
    public static class OSHelper
    {
        public static void OpenUri(Uri uri)
        {
            Start(uri.AbsoluteUri);
        }

        public static void OpenMail(string mailto)
        {
            Start(mailto);
        }

        private static void Start(string target)
        {
            try
            {
                // UseShellExecute makes the shell choose the handler; without it the target would
                // be started as an executable.
                Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                SystemLog.Instance.WarnFormat("Could not open {0}.", target);
                SystemLog.Instance.Error(ex);
            }
        }
    }
}
