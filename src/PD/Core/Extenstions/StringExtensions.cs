using System.IO;
using System.Linq;

namespace PD.Core.Extenstions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Replaces the characters a file name can't hold with '_'; null gives an empty string.
        /// </summary>
        public static string ToValidFileName(this string name)
        {
            var invalid = Path.GetInvalidFileNameChars();
            return new string((name ?? "").Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim();
        }
    }
}
