namespace PD.Core.PdService
{
    /// <summary>
    /// A newer version the update server announces.
    /// </summary>
    public class UpdateInfo
    {
        public string VersionDescription { get; set; }
    }
}
