// Stands in for the ImageShack image host: an upload copies the file into a folder under the
// program's work folder that stands for the host, and the link is that copy's file:// URI.
using System;
using System.IO;
using PD.Core.PDSettings;

namespace PD.Outputs.Remote.ImageShack
{
    internal static class ImageShackServer
    {
        public static string Upload(ShackAccount account, string filePath)
        {
            var folder = Path.Combine(AppSettings.General.WorkFolder, "Servers", account.HostName);
            Directory.CreateDirectory(folder);

            var target = Path.Combine(folder, Guid.NewGuid().ToString("N") + Path.GetExtension(filePath));
            File.Copy(filePath, target);
            return new Uri(target).AbsoluteUri;
        }
    }
}
