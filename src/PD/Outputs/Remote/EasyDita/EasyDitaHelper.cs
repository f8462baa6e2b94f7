using System.Linq;

namespace PD.Outputs.Remote.EasyDita
{
    public static class EasyDitaHelper
    {
        /// <summary>
        /// Keeps letters, digits, underscores and dashes, turns spaces into underscores and drops the
        /// rest; with an extension (".dita") the name ends with it.
        /// </summary>
        public static string ToValidName(string name, string extension = null)
        {
            name = name ?? string.Empty;
            if (!string.IsNullOrEmpty(extension) && name.EndsWith(extension, System.StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(0, name.Length - extension.Length);
            }

            var valid = new string(name.Replace(' ', '_').Where(c => char.IsLetterOrDigit(c) || c == '_' || c == '-').ToArray());
            return valid + (extension ?? string.Empty);
        }
    }
}
