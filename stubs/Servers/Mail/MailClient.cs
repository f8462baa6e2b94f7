// Stands in for the user's mail client: a message is written with its attachment as an .eml file
// into an outbox folder under the program's work folder, instead of being opened for sending.
using System.IO;
using System.Net.Mail;
using PD.Core.PDSettings;

namespace PD.Outputs.Remote.Mail
{
    internal static class MailClient
    {
        public static void Send(MailMessage message)
        {
            var outbox = Path.Combine(AppSettings.General.WorkFolder, "Outbox");
            Directory.CreateDirectory(outbox);

            // The user would pick the sender and recipient in the mail client.
            if (message.From == null)
                message.From = new MailAddress("me@localhost");
            if (message.To.Count == 0)
                message.To.Add("recipient@localhost");

            using (var client = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = outbox })
            {
                client.Send(message);
            }
        }
    }
}
