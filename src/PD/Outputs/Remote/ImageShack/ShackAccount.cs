namespace PD.Outputs.Remote.ImageShack
{
    /// <summary>
    /// The anonymous ImageShack account images are uploaded with.
    /// </summary>
    public class ShackAccount
    {
        public ShackAccount()
        {
            HostName = "imageshack.us";
        }

        public string HostName { get; set; }
    }
}
