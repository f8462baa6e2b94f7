/*
 * Turns a filled PDF template into a PDF file. Write registers a font resolver once per process,
 * chooses the text encoding, and walks the root's child elements in order. Headings and paragraphs
 * are word-wrapped with a gap above, img elements are drawn scaled, and other elements are
 * ignored. The instance keeps the current page, its graphics and a vertical cursor, and starts a
 * new page when the next line or image would pass the bottom margin.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace PD.Outputs
{
    /// <summary>
    /// Lays out a filled PDF template (h1, h2, h3, p, img src) on A4 pages.
    /// </summary>
    internal class PdfWriter
    {
        /// <summary>
        /// The margin in points on every side. On an A4 page of 595 by 842 points, this leaves a
        /// text width of 495 and a bottom limit of 792.
        /// </summary>
        private const double Margin = 50;
        /// <summary>
        /// PdfFontResolver ignores the family name and answers with its regular or bold file.
        /// </summary>
        private const string FontName = "Document";

        private readonly PdfDocument _pdf;
        private PdfPage _page;
        private XGraphics _graphics;
        private double _y;

        private PdfWriter(PdfDocument pdf)
        {
            _pdf = pdf;
        }

        public static void Write(XElement root, string path)
        {
            PdfFontResolver.Register();

            // Latin text is written as WinAnsi (readable text in the page content); any other script as Unicode.
            bool latin = root.Value.All(c => c < 128 || (c >= 160 && c < 256));
            // Text containing é (233) stays WinAnsi, while a single Cyrillic letter or a character
            // from 128 to 159 switches the whole document to Unicode.
            var fontOptions = new XPdfFontOptions(latin ? PdfFontEncoding.WinAnsi : PdfFontEncoding.Unicode);
            var fonts = new
            {
                h1 = new XFont(FontName, 20, XFontStyleEx.Bold, fontOptions),
                h2 = new XFont(FontName, 16, XFontStyleEx.Bold, fontOptions),
                h3 = new XFont(FontName, 13, XFontStyleEx.Bold, fontOptions),
                p = new XFont(FontName, 11, XFontStyleEx.Regular, fontOptions)
            };

            using (var pdf = new PdfDocument())
            {
                var writer = new PdfWriter(pdf);
                writer.NewPage();
                foreach (var e in root.Elements())
                {
                    string text = e.Value.Trim();
                    switch (e.Name.LocalName)
                    {
                        case "h1":
                            // Each h1 sets the document title, so the last one wins, even when its
                            // text is empty.
                            pdf.Info.Title = text;
                            writer.WriteText(text, fonts.h1, 12);
                            break;
                        case "h2":
                            writer.WriteText(text, fonts.h2, 10);
                            break;
                        case "h3":
                            writer.WriteText(text, fonts.h3, 8);
                            break;
                        case "p":
                            writer.WriteText(text, fonts.p, 4);
                            break;
                        case "img":
                            writer.WriteImage((string)e.Attribute("src"));
                            break;
                    }
                }
                // The last page's graphics are disposed before saving; NewPage disposed the
                // earlier pages' graphics.
                writer._graphics.Dispose();
                pdf.Save(path);
            }
        }

        private double Width
        {
            get { return _page.Width.Point - 2 * Margin; }
        }

        private double Bottom
        {
            get { return _page.Height.Point - Margin; }
        }

        private void NewPage()
        {
            if (_graphics != null)
            {
                _graphics.Dispose();
            }
            _page = _pdf.AddPage();
            _page.Size = PdfSharp.PageSize.A4;
            _graphics = XGraphics.FromPdfPage(_page);
            _y = Margin;
        }

        private void WriteText(string text, XFont font, double spaceBefore)
        {
            if (text.Length == 0)
            {
                return;
            }

            // The gap is added before the first line only; if that line moves to a new page, the
            // cursor restarts at the margin and the gap is lost.
            _y += spaceBefore;
            foreach (var line in text.Replace("\r", String.Empty).Split('\n'))
            {
                string current = String.Empty;
                // Words are added greedily while the measured line fits the width. A word wider
                // than the width is placed alone on a line and not broken, because nothing is
                // split while current is empty.
                foreach (var word in line.Split(' '))
                {
                    string candidate = current.Length == 0 ? word : current + " " + word;
                    if (current.Length > 0 && _graphics.MeasureString(candidate, font).Width > Width)
                    {
                        WriteLine(current, font);
                        current = word;
                    }
                    else
                    {
                        current = candidate;
                    }
                }
                // The remainder of each line is always written, so an empty line between two
                // breaks still moves the cursor down by one line height.
                WriteLine(current, font);
            }
        }

        private void WriteLine(string line, XFont font)
        {
            double height = font.GetHeight();
            // A line goes to a new page when its bottom would pass Bottom; for example, an 11
            // point line at cursor 785 passes 792.
            if (_y + height > Bottom)
            {
                NewPage();
            }
            _graphics.DrawString(line, font, XBrushes.Black, new XRect(Margin, _y, Width, height), XStringFormats.TopLeft);
            _y += height;
        }

        private void WriteImage(string file)
        {
            if (String.IsNullOrEmpty(file) || !File.Exists(file))
            {
                return;
            }

            using (var image = XImage.FromFile(file))
            {
                // Pixels at 96 dpi, shrunk to fit the page.
                double width = image.PixelWidth * 72.0 / 96;
                double height = image.PixelHeight * 72.0 / 96;
                // A 1200 by 900 pixel image is 900 by 675 points; fit = min(1, 495/900, 742/675) =
                // 0.55, so it is drawn at 495 by 371.25. The height limit is one page between the
                // margins, and fit never exceeds 1, so images are never enlarged.
                double fit = Math.Min(1, Math.Min(Width / width, (Bottom - Margin) / height));
                width *= fit;
                height *= fit;

                // Six points separate the image from what is above it, and an image that doesn't
                // fit moves to the top of a new page.
                _y += 6;
                if (_y + height > Bottom)
                {
                    NewPage();
                }
                _graphics.DrawImage(image, Margin, _y, width, height);
                _y += height;
            }
        }

        /// <summary>
        /// PDFsharp needs font files on every system but Windows: one regular and one bold TrueType face,
        /// found in the Windows fonts folder or under /usr/share/fonts.
        /// </summary>
        private class PdfFontResolver : IFontResolver
        {
            private static readonly object Sync = new object();
            private readonly string _regular;
            private readonly string _bold;

            private PdfFontResolver()
            {
                // Names are tried in order across all the font folders, including subfolders; the
                // final *.ttf takes any TrueType file when none of the named ones exists.
                _regular = Find("arial.ttf", "segoeui.ttf", "DejaVuSans.ttf", "LiberationSans-Regular.ttf", "*.ttf");
                // Bold has no wildcard, so it can be null, and ResolveTypeface then asks PDFsharp
                // to simulate bold from the regular face.
                _bold = Find("arialbd.ttf", "segoeuib.ttf", "DejaVuSans-Bold.ttf", "LiberationSans-Bold.ttf");
                if (_regular == null)
                {
                    throw new InvalidOperationException("No TrueType font was found for the PDF output.");
                }
            }

            public static void Register()
            {
                lock (Sync)
                {
                    // The first registration wins: an existing resolver, this one or another, is
                    // kept, and the lock stops two exports from creating two resolvers.
                    if (GlobalFontSettings.FontResolver == null)
                    {
                        GlobalFontSettings.FontResolver = new PdfFontResolver();
                    }
                }
            }

            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
            {
                bool hasBold = isBold && _bold != null;
                return new FontResolverInfo(hasBold ? "bold" : "regular", isBold && !hasBold, isItalic);
            }

            public byte[] GetFont(string faceName)
            {
                return File.ReadAllBytes(faceName == "bold" ? _bold : _regular);
            }

            private static string Find(params string[] names)
            {
                // GetFolderPath returns an empty string where there is no fonts folder; empty and
                // missing folders are dropped.
                var folders = new[] { Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts", "/usr/local/share/fonts" }
                    .Where(f => !String.IsNullOrEmpty(f) && Directory.Exists(f))
                    .ToArray();
                foreach (var name in names)
                {
                    foreach (var folder in folders)
                    {
                        string file = Directory.EnumerateFiles(folder, name, SearchOption.AllDirectories).FirstOrDefault();
                        if (file != null)
                        {
                            return file;
                        }
                    }
                }
                return null;
            }
        }
    }
}
