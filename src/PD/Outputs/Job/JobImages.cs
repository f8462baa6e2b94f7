using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using PD.Core.BaseImageOperations;
using PD.Core.Models;

namespace PD.Outputs.Job
{
    /// <summary>
    /// Writes the slides' images for a publishing job.
    /// </summary>
    internal static class JobImages
    {
        /// <summary>
        /// Copies each slide's image into the folder, or renders it with its drawings when it has any;
        /// returns the file name given to each slide's image.
        /// </summary>
        public static Dictionary<Slide, string> Write(Document document, string folder)
        {
            var names = new Dictionary<Slide, string>();
            foreach (var slide in document.Sections.SelectMany(s => s.Slides))
            {
                if (slide.Image == null || string.IsNullOrEmpty(slide.Image.Path) || !File.Exists(slide.Image.Path))
                    continue;

                var annotated = slide.Image.Annotations != null && slide.Image.Annotations.Any();
                var name = "image" + (names.Count + 1) + (annotated ? ".png" : Path.GetExtension(slide.Image.Path));
                if (annotated)
                    Render(slide, Path.Combine(folder, name));
                else
                    File.Copy(slide.Image.Path, Path.Combine(folder, name), true);

                names[slide] = name;
            }

            return names;
        }

        // Kept apart so that jobs whose slides have no drawings never load the WPF renderer.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Render(Slide slide, string path)
        {
            ImageAnnotationsRenderer.Instance.RenderImage(slide.Image.Path, path, slide.Image.Annotations);
        }
    }
}
