/*
 * Converts the direct child elements of an XML root into a Word document on A4 pages with 2 cm
 * margins. Each img whose src file exists becomes an inline picture, shrunk if needed to the text
 * width. Each non-empty p, h1, h2 or h3 becomes a paragraph, and headings use the three styles
 * that CreateStyles defines. Other elements and empty ones are skipped. The package is written to
 * the path when the WordprocessingDocument is disposed at the end of the using block.
 */
using System;
using System.IO;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using PdfSharp.Drawing;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

namespace PD.Outputs
{
    /// <summary>
    /// Lays out a filled Word template (h1, h2, h3, p, img src) as a .docx file.
    /// </summary>
    internal static class WordWriter
    {
        /// <summary>
        /// 914400 EMU per inch divided by 96 pixels per inch gives 9525 EMU per pixel.
        /// </summary>
        private const long EmuPerPixel = 9525;
        // A4 with 2 cm margins: 11906 - 2 * 1134 twips, 635 EMU a twip.
        private const long ContentWidthEmu = (11906 - 2 * 1134) * 635L;

        public static void Write(XElement root, string path)
        {
            using (var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document))
            {
                var main = doc.AddMainDocumentPart();
                // Supplies the Heading1 to Heading3 styles that heading paragraphs refer to by id.
                main.AddNewPart<StyleDefinitionsPart>().Styles = CreateStyles();

                var body = new Body();
                // Numbers the pictures from 1, so each DocProperties Id in the document is
                // distinct.
                uint pictureId = 0;
                foreach (var e in root.Elements())
                {
                    string name = e.Name.LocalName;
                    // Value joins all descendant text, so markup nested inside an element is
                    // reduced to its text.
                    string text = e.Value.Trim();
                    if (name == "img")
                    {
                        // Treats src as a local file path; an img with a missing attribute or a
                        // nonexistent file adds nothing.
                        string src = (string)e.Attribute("src");
                        if (!String.IsNullOrEmpty(src) && File.Exists(src))
                        {
                            body.Append(new Paragraph(new Run(CreatePicture(main, src, ++pictureId))));
                        }
                    }
                    else if (text.Length > 0 && (name == "p" || name == "h1" || name == "h2" || name == "h3"))
                    {
                        // Maps h1, h2 and h3 to Heading1, Heading2 and Heading3; p gets no style
                        // id.
                        body.Append(CreateParagraph(text, name == "p" ? null : "Heading" + name.Substring(1)));
                    }
                }

                // Page size and margins are in twips: 11906 by 16838 is A4, and 1134 is 2 cm.
                // Section properties are appended after all content, as the last child of the
                // body.
                body.Append(new SectionProperties(
                    new PageSize { Width = 11906U, Height = 16838U },
                    new PageMargin { Top = 1134, Bottom = 1134, Left = 1134U, Right = 1134U }));
                main.Document = new DocumentFormat.OpenXml.Wordprocessing.Document(body);
            }
        }

        /// <summary>
        /// Puts the whole text into one run, and each newline becomes a line break inside the same
        /// paragraph; for example, "a\r\nb" becomes text a, a break, then text b.
        /// </summary>
        private static Paragraph CreateParagraph(string text, string styleId)
        {
            var paragraph = new Paragraph();
            if (styleId != null)
            {
                paragraph.Append(new ParagraphProperties(new ParagraphStyleId { Val = styleId }));
            }

            var run = new Run();
            // Removing \r first makes \r\n and \n end lines alike; a lone \r simply disappears.
            string[] lines = text.Replace("\r", String.Empty).Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                {
                    run.Append(new Break());
                }
                // Preserve keeps leading and trailing spaces in each line instead of letting them
                // collapse.
                run.Append(new Text(lines[i]) { Space = SpaceProcessingModeValues.Preserve });
            }
            paragraph.Append(run);
            return paragraph;
        }

        private static Styles CreateStyles()
        {
            var styles = new Styles();
            // Font sizes are in half-points, so 36, 30 and 26 give 18, 15 and 13 pt for headings 1
            // to 3.
            string[] sizes = { "36", "30", "26" };
            for (int i = 1; i <= 3; i++)
            {
                // Each heading stays with the next paragraph and gets 12 pt before and 6 pt after
                // (spacing is in twentieths of a point). Its outline level is i - 1, so heading 1
                // gets level 0.
                styles.Append(new Style(
                    new StyleName { Val = "heading " + i },
                    new PrimaryStyle(),
                    new StyleParagraphProperties(
                        new KeepNext(),
                        new SpacingBetweenLines { Before = "240", After = "120" },
                        new OutlineLevel { Val = i - 1 }),
                    new StyleRunProperties(new Bold(), new FontSize { Val = sizes[i - 1] }))
                {
                    // The StyleId is the id that CreateParagraph writes for h1 to h3, so the two
                    // must stay in step.
                    Type = StyleValues.Paragraph,
                    StyleId = "Heading" + i
                });
            }
            return styles;
        }

        private static Drawing CreatePicture(MainDocumentPart main, string file, uint id)
        {
            // Any extension that starts with .jp, such as .jpg or .jpeg, is stored as JPEG;
            // everything else is stored as PNG.
            bool jpeg = Path.GetExtension(file).ToLowerInvariant().StartsWith(".jp");
            var part = main.AddImagePart(jpeg ? ImagePartType.Jpeg : ImagePartType.Png);
            using (var stream = File.OpenRead(file))
            {
                part.FeedData(stream);
            }

            long cx, cy;
            // The size comes from the pixel counts alone, treating every pixel as 1/96 inch
            // whatever resolution the file records.
            using (var image = XImage.FromFile(file))
            {
                cx = image.PixelWidth * EmuPerPixel;
                cy = image.PixelHeight * EmuPerPixel;
            }
            // A picture wider than the text area (6,120,130 EMU, about 17 cm) is shrunk to that
            // width with its aspect ratio kept. For example, 1000 by 500 px is 9,525,000 by
            // 4,762,500 EMU and becomes 6,120,130 by 3,060,065.
            if (cx > ContentWidthEmu)
            {
                cy = cy * ContentWidthEmu / cx;
                cx = ContentWidthEmu;
            }

            // The inline extent and the shape's extents carry the same size. Embed links the
            // picture to the image part added above through that part's relationship id.
            return new Drawing(
                new DW.Inline(
                    new DW.Extent { Cx = cx, Cy = cy },
                    new DW.EffectExtent { LeftEdge = 0L, TopEdge = 0L, RightEdge = 0L, BottomEdge = 0L },
                    new DW.DocProperties { Id = id, Name = "Picture " + id },
                    new DW.NonVisualGraphicFrameDrawingProperties(new A.GraphicFrameLocks { NoChangeAspect = true }),
                    new A.Graphic(
                        new A.GraphicData(
                            new PIC.Picture(
                                new PIC.NonVisualPictureProperties(
                                    new PIC.NonVisualDrawingProperties { Id = 0U, Name = Path.GetFileName(file) },
                                    new PIC.NonVisualPictureDrawingProperties()),
                                new PIC.BlipFill(
                                    new A.Blip { Embed = main.GetIdOfPart(part) },
                                    new A.Stretch(new A.FillRectangle())),
                                new PIC.ShapeProperties(
                                    new A.Transform2D(new A.Offset { X = 0L, Y = 0L }, new A.Extents { Cx = cx, Cy = cy }),
                                    new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle })))
                        { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))
                {
                    // Leaves no extra space around the inline picture.
                    DistanceFromTop = 0U,
                    DistanceFromBottom = 0U,
                    DistanceFromLeft = 0U,
                    DistanceFromRight = 0U
                });
        }
    }
}
