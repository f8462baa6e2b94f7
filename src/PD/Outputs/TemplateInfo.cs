using System;

namespace PD.Outputs
{
    public class TemplateInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A preview image beside the template (same name, .png), or null.
        /// </summary>
        public string ArticlePreviewPath { get; set; }
        /// <summary>
        /// The template file.
        /// </summary>
        public string Path { get; set; }
    }
}
