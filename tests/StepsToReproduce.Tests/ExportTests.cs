/*
 * Exports one fixed two-section document through DefaultExportManager in each of the four formats.
 * A reader for each format then pulls plain text back out of the written file, and the test checks
 * that section titles, slide titles and notes appear in Expected's order with no FlowDocument
 * markup left in. Two further tests call TemplateWriter directly with tiny templates to check
 * block skipping, escaping and the error on an unclosed block. Each export works in a new temp
 * folder holding the image and the output, which is deleted once the assertions pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
using PD.Controls;
using PD.Core.BaseImageOperations;
using PD.Core.Models;
using PD.Outputs;
using PdfSharp.Pdf.IO;
using Xunit;

namespace StepsToReproduce.Tests
{
    public class ExportTests
    {
        // A 1x1 PNG.
        private const string TinyPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==";

        /// <summary>
        /// Titles and descriptions in reading order. "Click File &amp; wait" checks that the
        /// ampersand survives each format's escaping, and the last two entries of section one come
        /// from Notes.
        /// </summary>
        private static readonly string[] Expected =
        {
            "Section One", "Open the menu", "Click File & wait", "Pick Export", "Choose a format", "Then press OK",
            "Section Two", "Save the file", "Press Save"
        };

        // Notes as the notes box stores them: a FlowDocument whose second paragraph holds a bold run.
        private const string Notes =
            "<FlowDocument PagePadding=\"5,0,5,0\" AllowDrop=\"True\" xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">" +
            "<Paragraph><Run xml:space=\"preserve\">Choose a format</Run></Paragraph>" +
            "<Paragraph><Run xml:space=\"preserve\">Then </Run><Run FontWeight=\"Bold\">press</Run><Run xml:space=\"preserve\"> OK</Run></Paragraph>" +
            "</FlowDocument>";

        [Theory]
        [InlineData("Word", ".docx")]
        [InlineData("Pdf", ".pdf")]
        [InlineData("Html", ".html")]
        [InlineData("Xml", ".xml")]
        public async Task ExportWritesSectionsAndSlidesInOrder(string format, string extension)
        {
            string folder = NewFolder();
            var manager = new DefaultExportManager();
            // Templates are loaded here before the first one of the chosen format is picked.
            await manager.ReloadAsync();
            var template = Templates(manager, format).First();

            string path = Path.Combine(folder, "Steps" + extension);
            string written = await manager.ExportAsync(CreateDocument(folder), template,
                new OutputDocumentOptions { ImageQuality = ImageQuality.High, ImageScale = 1 }, path);

            Assert.Equal(path, written);
            string text = ReadText(format, path);
            // Each search starts just after the previous match, so every text must be present and
            // in this order; for example, "Choose a format" is looked for only after "Pick
            // Export".
            int at = 0;
            foreach (var expected in Expected)
            {
                int found = text.IndexOf(expected, at, StringComparison.Ordinal);
                Assert.True(found >= 0, format + " misses or misorders: " + expected);
                at = found + expected.Length;
            }
            Assert.DoesNotContain("FlowDocument", text);
            Assert.DoesNotContain("Paragraph", text);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void TemplateWriterSkipsEmptyBlocksAndEscapesValues()
        {
            var document = new Document
            {
                Name = "Doc",
                Options = new DocumentOptions { Title = "A < B" },
                Sections = new[] { new Section { Title = "S", Slides = new[] { new Slide { Title = "T" } } } }
            };

            // The image block is left out because the slide has no image, "<" in the title is
            // written as &lt;, and slide numbers count from 1, giving "A &lt; B|1".
            string text = TemplateWriter.Write(document,
                "{{document.title}}|{{#sections}}{{#slides}}{{slide.number}}{{#slide.image}}<img/>{{/slide.image}}{{/slides}}{{/sections}}",
                slide => null);

            Assert.Equal("A &lt; B|1", text);
        }

        [Fact]
        public void TemplateWriterRejectsAnUnclosedBlock()
        {
            // A {{#sections}} without its {{/sections}} must throw FormatException.
            Assert.Throws<FormatException>(() => TemplateWriter.Write(new Document(), "{{#sections}}{{section.title}}", s => null));
        }

        private static TemplateInfo[] Templates(IExportManager manager, string format)
        {
            switch (format)
            {
                case "Word": return manager.WordTemplates;
                case "Pdf": return manager.PdfTemplates;
                case "Html": return manager.HtmlTemplates;
                default: return manager.XmlTemplates;
            }
        }

        private static string ReadText(string format, string path)
        {
            switch (format)
            {
                case "Word":
                    using (var doc = WordprocessingDocument.Open(path, false))
                    {
                        // Puts each Word paragraph's text on its own line.
                        return String.Join("\n", doc.MainDocumentPart.Document.Body.Descendants<Paragraph>().Select(p => p.InnerText));
                    }
                case "Pdf":
                    // Latin text is written as WinAnsi strings, readable in the pages' content streams.
                    using (var pdf = PdfReader.Open(path, PdfDocumentOpenMode.Import))
                    {
                        Assert.True(pdf.PageCount >= 1);
                        return String.Join("\n", pdf.Pages.Cast<PdfSharp.Pdf.PdfPage>()
                            .Select(p => Encoding.Latin1.GetString(p.Contents.CreateSingleContent().Stream.UnfilteredValue)));
                    }
                case "Html":
                    // The HTML output must parse as XML; Value joins all the text under body.
                    return XDocument.Parse(File.ReadAllText(path)).Root.Element("body").Value;
                default:
                    // Takes each element's title attribute and, for leaf elements only, its text,
                    // so that text held in attributes and text held in leaf elements are both
                    // searched.
                    return String.Join("\n", XDocument.Load(path).Root.DescendantsAndSelf()
                        .Select(e => (string)e.Attribute("title") + "\n" + (e.HasElements ? String.Empty : e.Value)));
            }
        }

        private static Document CreateDocument(string folder)
        {
            string image = Path.Combine(folder, "shot.png");
            // All three slides share the one image file written here.
            File.WriteAllBytes(image, Convert.FromBase64String(TinyPng));
            Func<string, string, Slide> slide = (title, description) => new Slide
            {
                Title = title,
                Description = description,
                Image = new SlideImage { Path = image, Annotations = new List<GraphicsBase>() }
            };

            return new Document
            {
                Name = "Steps",
                Options = new DocumentOptions { Title = "Steps", AuthorName = "Tester", Description = "How to export" },
                Sections = new[]
                {
                    new Section { Title = "Section One", Slides = new[] { slide("Open the menu", "Click File & wait"), slide("Pick Export", Notes) } },
                    new Section { Title = "Section Two", Slides = new[] { slide("Save the file", "Press Save") } }
                }
            };
        }

        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "export-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
