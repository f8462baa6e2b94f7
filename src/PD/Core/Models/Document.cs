using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PD.Controls;

namespace PD.Core.Models
{
    public enum DocumentVersion
    {
        Legacy,
        V1,
        Current
    }

    /// <summary>
    /// A stored document: its options and its sections in order. Path and Version describe the
    /// file it was read from and are not stored in it.
    /// </summary>
    [Serializable]
    public class Document
    {
        public string Name { get; set; }
        [XmlIgnore]
        public string Path { get; set; }
        public DocumentOptions Options { get; set; }
        public Section[] Sections { get; set; }
        [XmlIgnore]
        public DocumentVersion Version { get; set; }
    }

    [Serializable]
    public class DocumentOptions
    {
        public string AuthorName { get; set; }
        public string Description { get; set; }
        public string Title { get; set; }
        public DateTime LastChangedAt { get; set; }
    }

    /// <summary>
    /// IsDefault marks the untitled section that holds slides outside any section.
    /// </summary>
    [Serializable]
    public class Section
    {
        public string Title { get; set; }
        public bool IsDefault { get; set; }
        public Slide[] Slides { get; set; }
    }

    [Serializable]
    public class Slide
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public SlideImage Image { get; set; }
    }

    [Serializable]
    public class SlideImage
    {
        public SlideImage()
        {
            Annotations = new List<GraphicsBase>();
        }

        public string Path { get; set; }
        public List<GraphicsBase> Annotations { get; set; }
    }
}
