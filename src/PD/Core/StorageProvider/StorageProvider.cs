/*
 * Loads and saves documents as zip packages. FileSystemStorageProvider reads the package's version
 * entry first and hands the path to a DocumentRW made for that version; any exception while
 * reading or writing is logged and turned into null or false. DocumentRW stores the slides' image
 * files under numbered entry names, swapping each image path for its entry name only while
 * document.xml is serialized. On reading, it extracts those entries to temp files and points the
 * images back at them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;
using Bobasoft;
using PD.Common.Logging;
using PD.Core.Models;
using PD.Core.PDSettings;

namespace PD.Core.StorageProvider
{
    public interface IStorageProvider
    {
        /// <summary>
        /// Null when the file can't be read.
        /// </summary>
        Document Read(string path);
        DocumentVersion GetDocumentVersion(string path);
        bool Save(Document document, string path, DocumentVersion version);
    }

    public class FileSystemStorageProvider : IStorageProvider
    {
        public Document Read(string path)
        {
            try
            {
                // The version comes from a separate open of the package before the reader opens it
                // again. A path that isn't a zip, or a package without document.xml, throws here
                // and ends as a logged null.
                return DocumentRW.GetDocumentReader(GetDocumentVersion(path)).ReadFromFile(path);
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// History files (.sshistory) and packages that record no newer version are Legacy.
        /// </summary>
        public DocumentVersion GetDocumentVersion(string path)
        {
            // A history file is recognised by its extension alone, compared without case, so it is
            // never opened to look for a version entry.
            if (string.Equals(Path.GetExtension(path), ".sshistory", StringComparison.OrdinalIgnoreCase))
                return DocumentVersion.Legacy;

            using (var zip = ZipFile.OpenRead(path))
            {
                var entry = zip.GetEntry(DocumentRW.VersionEntry);
                if (entry == null)
                    return DocumentVersion.Legacy;
                using (var reader = new StreamReader(entry.Open()))
                {
                    DocumentVersion version;
                    // Surrounding whitespace is trimmed first; text that doesn't parse as a
                    // DocumentVersion falls back to Legacy instead of throwing.
                    return Enum.TryParse(reader.ReadToEnd().Trim(), out version) ? version : DocumentVersion.Legacy;
                }
            }
        }

        public bool Save(Document document, string path, DocumentVersion version)
        {
            try
            {
                DocumentRW.GetDocumentReader(version).WriteToFile(path, document);
                return true;
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error(ex);
                return false;
            }
        }
    }

    /// <summary>
    /// The document file: a zip package holding "version", "document.xml" and the slides' images
    /// under "images/"; each stored image path is its entry name.
    /// </summary>
    public class DocumentRW
    {
        internal const string VersionEntry = "version";
        private const string DocumentEntry = "document.xml";
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Document));

        private readonly DocumentVersion _version;

        private DocumentRW(DocumentVersion version)
        {
            _version = version;
        }

        public static DocumentRW GetDocumentReader(DocumentVersion version)
        {
            return new DocumentRW(version);
        }

        public void WriteToFile(string path, Document document)
        {
            // The images and their current paths are captured up front, because the loop
            // overwrites each Path and the finally block restores the captured values even when
            // the write fails.
            var images = AllImages(document).ToArray();
            var paths = images.Select(i => i.Path).ToArray();
            try
            {
                using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
                {
                    for (int i = 0; i < images.Length; i++)
                    {
                        // Each Path is cleared before the check, so an image whose file is empty
                        // or missing is serialized without a path.
                        images[i].Path = null;
                        if (string.IsNullOrEmpty(paths[i]) || !File.Exists(paths[i]))
                            continue;
                        // Entry names use the image's index among all images, so skipped images
                        // leave gaps: if a .png comes first, the second file is missing and a .jpg
                        // comes third, the package holds images/0.png and images/2.jpg.
                        images[i].Path = "images/" + i + Path.GetExtension(paths[i]);
                        zip.CreateEntryFromFile(paths[i], images[i].Path);
                    }
                    using (var writer = new StreamWriter(zip.CreateEntry(VersionEntry).Open()))
                        writer.Write(_version.ToString());
                    // document.xml is serialized last, after every Path has been switched to its
                    // entry name, so the XML records entry names and not disk paths.
                    using (var stream = zip.CreateEntry(DocumentEntry).Open())
                        Serializer.Serialize(stream, document);
                }
            }
            finally
            {
                for (int i = 0; i < images.Length; i++)
                    images[i].Path = paths[i];
            }
        }

        /// <summary>
        /// Extracts the images into the temp folder and points the slides at them.
        /// </summary>
        public Document ReadFromFile(string path)
        {
            using (var zip = ZipFile.OpenRead(path))
            {
                Document document;
                using (var stream = zip.GetEntry(DocumentEntry).Open())
                    document = (Document)Serializer.Deserialize(stream);

                var general = IoC.Resolve<ISettingsManager>().Get<AppSettings.General>();
                foreach (var image in AllImages(document).Where(i => !string.IsNullOrEmpty(i.Path)))
                {
                    // The stored path is looked up as an entry name; an entry missing from the
                    // package clears the path instead of failing the read.
                    var entry = zip.GetEntry(image.Path);
                    if (entry == null)
                    {
                        image.Path = null;
                        continue;
                    }
                    var file = general.GenerateTempFileName("", Path.GetExtension(image.Path).TrimStart('.'));
                    entry.ExtractToFile(file, true);
                    image.Path = file;
                }

                // Missing Sections, Slides and Options are replaced with empty values, so callers
                // can iterate the document without null checks.
                document.Sections = document.Sections ?? new Section[0];
                foreach (var section in document.Sections)
                    section.Slides = section.Slides ?? new Slide[0];
                document.Options = document.Options ?? new DocumentOptions();
                document.Path = path;
                document.Version = _version;
                return document;
            }
        }

        private static IEnumerable<SlideImage> AllImages(Document document)
        {
            return (document.Sections ?? new Section[0])
                .SelectMany(s => s.Slides ?? new Slide[0])
                .Where(s => s.Image != null)
                .Select(s => s.Image);
        }
    }
}
