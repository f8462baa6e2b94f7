namespace PD.Outputs.Remote
{
    /// <summary>
    /// What a publishing job leaves on the server; PrimaryLink opens it.
    /// </summary>
    public class RemotePackage
    {
        public string PrimaryLink { get; set; }
    }
}
