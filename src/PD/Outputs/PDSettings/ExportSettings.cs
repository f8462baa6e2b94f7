using System;
using PD.Core.PDSettings;

namespace PD.Outputs.PDSettings
{
    public static class ExportSettings
    {
        /// <summary>
        /// The export history section the settings manager stores.
        /// </summary>
        [Serializable]
        public class History : ISettings
        {
        }
    }
}
