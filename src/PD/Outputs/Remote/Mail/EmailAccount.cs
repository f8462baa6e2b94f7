namespace PD.Outputs.Remote.Mail
{
    public class EmailAccount
    {
        /// <summary>
        /// Whether images can be shared by e-mail: the mail client is always there.
        /// </summary>
        public static bool Enabled
        {
            get { return true; }
        }
    }
}
