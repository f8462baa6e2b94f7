using System.Threading.Tasks;
using PD.Core.Models;

namespace PD.Outputs
{
    /// <summary>
    /// Lists the templates shipped under Templates/&lt;Format&gt;/ and writes a document through one of them.
    /// </summary>
    public interface IExportManager
    {
        TemplateInfo[] WordTemplates { get; }
        TemplateInfo[] PdfTemplates { get; }
        TemplateInfo[] HtmlTemplates { get; }
        TemplateInfo[] XmlTemplates { get; }
        TemplateInfo[] DitaTemplates { get; }
        TemplateInfo[] ConfluenceTemplates { get; }

        Task ReloadAsync();

        /// <summary>
        /// Writes the document to path in the template's format and returns the path written.
        /// </summary>
        Task<string> ExportAsync(Document document, TemplateInfo template, OutputDocumentOptions options, string path);
    }
}
