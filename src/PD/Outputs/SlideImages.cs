using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PD.Core.BaseImageOperations;
using PD.Core.Models;

namespace PD.Outputs
{
    /// <summary>
    /// Puts a slide's image into an output folder: a plain copy when it has no drawings and needs no
    /// scaling or re-encoding; otherwise rendered (drawings), scaled and encoded (Low and Medium as JPEG).
    /// </summary>
    public static class SlideImages
    {
        /// <summary>
        /// Returns the file written, or null when the slide has no image file.
        /// </summary>
        public static string Prepare(Slide slide, string folder, int number, OutputDocumentOptions options)
        {
            if (slide.Image == null || String.IsNullOrEmpty(slide.Image.Path) || !File.Exists(slide.Image.Path))
            {
                return null;
            }

            Directory.CreateDirectory(folder);
            bool hasDrawings = slide.Image.Annotations != null && slide.Image.Annotations.Count > 0;
            bool reencode = Math.Abs(options.ImageScale - 1) > 0.001
                || options.ImageQuality == ImageQuality.Low || options.ImageQuality == ImageQuality.Medium;

            if (!hasDrawings && !reencode)
            {
                string dest = Path.Combine(folder, "slide" + number + Path.GetExtension(slide.Image.Path));
                File.Copy(slide.Image.Path, dest, true);
                return dest;
            }

            return Render(slide, Path.Combine(folder, "slide" + number), options, hasDrawings, reencode);
        }

        /// <summary>
        /// WPF work, kept apart so that copying needs no WPF.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string Render(Slide slide, string destNoExt, OutputDocumentOptions options, bool hasDrawings, bool reencode)
        {
            string src = slide.Image.Path;
            string png = destNoExt + ".png";
            if (hasDrawings)
            {
                ImageAnnotationsRenderer.Instance.RenderImage(src, png, slide.Image.Annotations);
                src = png;
            }

            if (!reencode)
            {
                return png;
            }

            BitmapSource image;
            using (var stream = File.OpenRead(src))
            {
                image = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }

            if (Math.Abs(options.ImageScale - 1) > 0.001 && options.ImageScale > 0)
            {
                image = new TransformedBitmap(image, new ScaleTransform(options.ImageScale, options.ImageScale));
            }

            bool jpeg = options.ImageQuality == ImageQuality.Low || options.ImageQuality == ImageQuality.Medium;
            BitmapEncoder encoder = jpeg
                ? new JpegBitmapEncoder { QualityLevel = options.ImageQuality == ImageQuality.Low ? 60 : 85 }
                : new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));

            string dest = destNoExt + (jpeg ? ".jpg" : ".png");
            using (var stream = File.Create(dest))
            {
                encoder.Save(stream);
            }
            return dest;
        }
    }
}
