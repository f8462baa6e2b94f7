using System.IO;
using System.Net.Mail;
using PD.Outputs.Local;

namespace PD.Outputs.Remote.Mail
{
    /// <summary>
    /// Hands one file to the mail client as the attachment of a new message.
    /// </summary>
    public class EmailUploader
    {
        private SingleFileLocalPackage _package;

        public void SetupUpload(SingleFileLocalPackage package)
        {
            _package = package;
        }

        public void DoShareSync()
        {
            using (var message = new MailMessage())
            {
                message.Subject = Path.GetFileNameWithoutExtension(_package.FilePath);
                message.Body = "The screenshot is attached.";
                message.Attachments.Add(new Attachment(_package.FilePath));
                MailClient.Send(message);
            }
        }
    }
}
