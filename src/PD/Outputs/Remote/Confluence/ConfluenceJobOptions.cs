/*
 * Bundles everything one Confluence publishing job needs. The constructor fixes every property
 * except OutputOptions. OutputOptions starts as a new OutputDocumentOptions for each instance,
 * which the caller may adjust or replace before the job runs.
 */
using PD.Core.Models;
using PD.Core.PDSettings.Accounts;

namespace PD.Outputs.Remote.Confluence
{
    /// <summary>
    /// What a ConfluenceJob publishes and where: a new page under Parent, its content stored as FileName.
    /// </summary>
    public class ConfluenceJobOptions
    {
        public ConfluenceJobOptions(Document document, ConfluenceAccount account, TemplateInfo template, string fileName, ConfluencePage parent)
        {
            Document = document;
            Account = account;
            Template = template;
            FileName = fileName;
            Parent = parent;
            OutputOptions = new OutputDocumentOptions();
        }

        public Document Document { get; private set; }

        public ConfluenceAccount Account { get; private set; }

        public TemplateInfo Template { get; private set; }

        public string FileName { get; private set; }

        public ConfluencePage Parent { get; private set; }

        public OutputDocumentOptions OutputOptions { get; set; }
    }
}
