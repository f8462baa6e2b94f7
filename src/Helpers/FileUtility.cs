using PD.Core.Extenstions;

namespace ProcessDocumentor.Metro.Helpers
{
    public static class FileUtility
    {
        /// <summary>
        /// A file name made of <paramref name="name"/> without the characters a file name can't
        /// hold, and the extension, given with or without its dot.
        /// </summary>
        public static string GenerateFileName(string name, string extension)
        {
            var fileName = name.ToValidFileName();
            if (fileName.Length == 0)
                fileName = "Untitled";

            var ext = (extension ?? "").TrimStart('.');
            return ext.Length == 0 ? fileName : fileName + "." + ext;
        }
    }
}
