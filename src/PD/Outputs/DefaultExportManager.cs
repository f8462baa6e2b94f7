/*
 * Finds export templates on disk and writes a document through one of them. ReloadAsync fills six
 * template lists on a worker thread. ExportAsync picks its path by the template's folder name: for
 * Word and PDF, the filled template gets absolute paths to images prepared in a temporary folder,
 * is parsed as XML and handed to WordWriter or PdfWriter, and the folder is then removed. Any
 * other template gets relative links into a folder kept beside the output. ImageLinks numbers the
 * images on both paths.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using PD.Core.Models;

namespace PD.Outputs
{
    /// <summary>
    /// Reads the templates from Templates/&lt;Format&gt;/ beside the program (Word, Pdf, Html, Xml, Dita,
    /// Confluence). Word and PDF templates are small XML files (h1, h2, h3, p, img) that the exporter lays out;
    /// the others are written as the template gives them, with the slides' images in a "&lt;name&gt;_files"
    /// folder beside the output.
    /// </summary>
    public class DefaultExportManager : IExportManager
    {
        private static readonly string[] PreviewExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".bmp" };

        public DefaultExportManager()
        {
            // All six lists start as one shared empty array, so they are never null before the
            // first reload.
            WordTemplates = PdfTemplates = HtmlTemplates = XmlTemplates = DitaTemplates = ConfluenceTemplates = new TemplateInfo[0];
        }

        public TemplateInfo[] WordTemplates { get; private set; }
        public TemplateInfo[] PdfTemplates { get; private set; }
        public TemplateInfo[] HtmlTemplates { get; private set; }
        public TemplateInfo[] XmlTemplates { get; private set; }
        public TemplateInfo[] DitaTemplates { get; private set; }
        public TemplateInfo[] ConfluenceTemplates { get; private set; }

        public Task ReloadAsync()
        {
            return Task.Run(() =>
            {
                // Each list is replaced as soon as its folder has been read, so a caller reading
                // during a reload can see new lists for some formats and old ones for others.
                WordTemplates = LoadTemplates("Word");
                PdfTemplates = LoadTemplates("Pdf");
                HtmlTemplates = LoadTemplates("Html");
                XmlTemplates = LoadTemplates("Xml");
                DitaTemplates = LoadTemplates("Dita");
                ConfluenceTemplates = LoadTemplates("Confluence");
            });
        }

        public Task<string> ExportAsync(Document document, TemplateInfo template, OutputDocumentOptions options, string path)
        {
            return Task.Run(() =>
            {
                options = options ?? new OutputDocumentOptions();
                // The format is the name of the folder that holds the template:
                // Templates/Pdf/Basic.xml takes the PDF path.
                string format = Path.GetFileName(Path.GetDirectoryName(template.Path));
                string text = File.ReadAllText(template.Path);
                bool isWord = String.Equals(format, "Word", StringComparison.OrdinalIgnoreCase);

                if (isWord || String.Equals(format, "Pdf", StringComparison.OrdinalIgnoreCase))
                {
                    string folder = Path.Combine(Path.GetTempPath(), "pd-export-" + Guid.NewGuid().ToString("N"));
                    try
                    {
                        // Images are linked by their full temp path so that the writer can load
                        // them; the finally block deletes the temp folder even if writing fails.
                        var root = XElement.Parse(TemplateWriter.Write(document, text, ImageLinks(folder, options, file => file)));
                        if (isWord)
                        {
                            WordWriter.Write(root, path);
                        }
                        else
                        {
                            PdfWriter.Write(root, path);
                        }
                    }
                    finally
                    {
                        if (Directory.Exists(folder))
                        {
                            Directory.Delete(folder, true);
                        }
                    }
                }
                else
                {
                    string name = Path.GetFileNameWithoutExtension(path) + "_files";
                    // For an output of C:\out\My Doc.html, the images go to C:\out\My Doc_files
                    // and are linked as My%20Doc_files/ followed by the file name.
                    string folder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), name);
                    string link = Uri.EscapeDataString(name) + "/";
                    File.WriteAllText(path, TemplateWriter.Write(document, text, ImageLinks(folder, options, file => link + Path.GetFileName(file))));
                }

                return path;
            });
        }

        private static Func<Slide, string> ImageLinks(string folder, OutputDocumentOptions options, Func<string, string> link)
        {
            int number = 0;
            return slide =>
            {
                // The counter is shared by every call of one returned function and grows before
                // Prepare runs, so a slide without an image still uses up a number.
                string file = SlideImages.Prepare(slide, folder, ++number, options);
                return file == null ? null : link(file);
            };
        }

        private static TemplateInfo[] LoadTemplates(string format)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates", format);
            if (!Directory.Exists(folder))
            {
                return new TemplateInfo[0];
            }

            // Files with a preview image extension, in any letter case, are left out of the list,
            // and the rest are sorted by name, ignoring case.
            return Directory.GetFiles(folder)
                .Where(f => !PreviewExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .Select(f =>
                {
                    // Report.xml takes a Report.png beside it as its preview.
                    string preview = Path.ChangeExtension(f, ".png");
                    // The id is an MD5 hash of format and file name, such as Word/Report.xml, so
                    // renaming a template or moving it to another format folder changes its id.
                    return new TemplateInfo
                    {
                        // The same template keeps its id from one start to the next.
                        Id = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(format + "/" + Path.GetFileName(f)))),
                        Name = Path.GetFileNameWithoutExtension(f),
                        Path = f,
                        ArticlePreviewPath = File.Exists(preview) ? preview : null
                    };
                })
                .ToArray();
        }
    }
}
