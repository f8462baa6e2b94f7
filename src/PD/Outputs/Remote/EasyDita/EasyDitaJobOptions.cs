using PD.Core.Models;
using PD.Core.PDSettings.Accounts;

namespace PD.Outputs.Remote.EasyDita
{
    /// <summary>
    /// What an EasyDitaJob publishes and where: the topic's folder and file name, and the assets folder
    /// (null: the job creates one beside the topic).
    /// </summary>
    public class EasyDitaJobOptions
    {
        public EasyDitaJobOptions(Document document, EasyDitaAccount account, TemplateInfo template, RepositoryContainer container, string fileName)
        {
            Document = document;
            Account = account;
            Template = template;
            Container = container;
            FileName = fileName;
            OutputOptions = new OutputDocumentOptions();
        }

        public Document Document { get; private set; }

        public EasyDitaAccount Account { get; private set; }

        public TemplateInfo Template { get; private set; }

        public RepositoryContainer Container { get; private set; }

        public string FileName { get; private set; }

        public OutputDocumentOptions OutputOptions { get; set; }

        public RepositoryContainer AssetsContainer { get; set; }
    }
}
