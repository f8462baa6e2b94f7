using System.Collections.Generic;
using System.IO;
using System.Linq;
using PD.Core.Models;

namespace PD.Outputs.Job
{
    /// <summary>
    /// Writes the slides' images for a publishing job.
    /// </summary>
    internal static class JobImages
    {
        /// <summary>
        /// Writes each slide's image into the folder as the export does (rendered with its drawings, at
        /// the options' quality and scale); returns the file name given to each slide's image.
        /// </summary>
        public static Dictionary<Slide, string> Write(Document document, string folder, OutputDocumentOptions options)
        {
            var names = new Dictionary<Slide, string>();
            foreach (var slide in document.Sections.SelectMany(s => s.Slides))
            {
                var file = SlideImages.Prepare(slide, folder, names.Count + 1, options);
                if (file != null)
                    names[slide] = Path.GetFileName(file);
            }

            return names;
        }
    }
}
