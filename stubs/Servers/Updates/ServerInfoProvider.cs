// Stand-in for the vendor's update server. The announcement is a text file on this machine: the
// file the STEPSTOREPRODUCE_UPDATE_FILE environment variable names, else update.txt in the work
// folder. No file (or an empty one) means no update.
using System;
using System.IO;
using PD.Core.PDSettings;
using PD.Core.PdService;

namespace PD.Core.Server
{
    public static class ServerInfoProvider
    {
        public static UpdateInfo GetUpdatesInfo()
        {
            var path = Environment.GetEnvironmentVariable("STEPSTOREPRODUCE_UPDATE_FILE");
            if (String.IsNullOrEmpty(path) && AppSettings.General.WorkFolder != null)
                path = Path.Combine(AppSettings.General.WorkFolder, "update.txt");
            if (String.IsNullOrEmpty(path) || !File.Exists(path))
                return null;

            var text = File.ReadAllText(path).Trim();
            return text.Length == 0 ? null : new UpdateInfo { VersionDescription = text };
        }
    }
}
