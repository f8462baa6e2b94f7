/*
 * Converts between the stored core types (accounts, hotkeys, documents, sections, slides) and the
 * UI model classes. Documents, sections and slides map in both directions. Loading flattens every
 * section's slides into one ordered slide list and tags each slide with its section model. Saving
 * regroups that flat list by section. Each slide and section model gets a fresh id from
 * ModelIdGenerator whenever it is mapped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PD.Controls;
using PD.Core;
using PD.Core.Models;
using PD.Core.PDSettings.Accounts;
using PD.Outputs.Remote.Confluence;
using PD.Outputs.Remote.Dropbox;
using PD.Outputs.Remote.EasyDita;
using PD.Outputs.Remote.FTP;
using PD.Outputs.Remote.WebDAV;
using ProcessDocumentor.Metro.Controls;
using ProcessDocumentor.Metro.Helpers;

namespace ProcessDocumentor.Metro.Models
{
	public static class ModelMapper
	{
		/// <summary>
		/// The runtime type picks the per-provider overload. A null entity fails every type check,
		/// so it ends in NotSupportedException, the same as any unlisted account type.
		/// </summary>
		public static AccountModel Map(IAccount entity)
		{
            if (entity is FtpAccount)
			    return Map(entity as FtpAccount);

            if (entity is DropboxAccount)
                return Map(entity as DropboxAccount);

            if (entity is WebDAVAccount)
                return Map(entity as WebDAVAccount);

            if (entity is EasyDitaAccount)
                return Map(entity as EasyDitaAccount);

            if (entity is ConfluenceAccount)
                return Map(entity as ConfluenceAccount);

            throw new NotSupportedException();
		}

		public static AccountModel Map(FtpAccount entity)
		{
			return new AccountModel(entity.Id, AccountProvider.Ftp, "FTP", entity.UserName);
		}

		/// <summary>
		/// Unlike the other providers, Dropbox passes null as the fourth argument because no user
		/// name or login is read from it.
		/// </summary>
		public static AccountModel Map(DropboxAccount entity)
		{
			return new AccountModel(entity.Id, AccountProvider.Dropbox, "Dropbox", null);
		}

		public static AccountModel Map(WebDAVAccount entity)
		{
			return new AccountModel(entity.Id, AccountProvider.WebDav, "WebDav", entity.UserName);
		}

		/// <summary>
		/// new Uri throws UriFormatException unless HostName is an absolute URI; Info keeps only
		/// the host, dropping scheme, port and path.
		/// </summary>
		public static AccountModel Map(EasyDitaAccount entity)
		{
			return new AccountModel(entity.Id, AccountProvider.EasyDita, "EasyDita", entity.Login) {
				Info = new Uri(entity.HostName).Host
			};
		}

		/// <summary>
		/// Unlike EasyDita, Info keeps the whole URI as normalised by Uri.ToString, not just the
		/// host.
		/// </summary>
		public static AccountModel Map(ConfluenceAccount entity)
		{
			return new AccountModel(entity.Id, AccountProvider.Confluence, "Confluence", entity.Login) {
				Info = new Uri(entity.HostName).ToString()
			};
		}

        public static AppOptionsModel.HotkeyModel Map(this Hotkey entity)
        {
            return new AppOptionsModel.HotkeyModel
            {
                Alt = entity.Alt,
                Ctrl = entity.Ctrl,
                Shift = entity.Shift,
                Key = entity.Key
            };
        }

        /// <summary>
        /// The default section maps to a null Section, so its slides look unsectioned in the UI. A
        /// section with no slides adds one SlideEmptyModel carrying that section, so the section
        /// still exists when the list is regrouped on save.
        /// </summary>
        public static DocumentModel Map(this Document doc)
        {
            ObservableCollection<SlideModel> slidesCol = new ObservableCollection<SlideModel>();

            foreach (var section in doc.Sections)
            {
                // One SlideSectionModel is shared by all slides of the section, and the reverse
                // mapping groups slides by that shared object.
                var newSection = section.IsDefault ? null : Map(section);
                if (section.Slides.Length == 0)
                {
                    slidesCol.Add(new SlideEmptyModel { Section = newSection });
                }
                else
                {
                    var slideModels = section.Slides.Select(Map);
                    foreach (var slide in slideModels)
                    {
                        slide.Section = newSection;
                        slidesCol.Add(slide);
                    }
                }
            }
            // LastChangedAt is not read from the document, and IsDirty starts false because
            // nothing has been edited yet.
            return new DocumentModel
            {
                Name = doc.Name,
                Path = doc.Path,
                SaveVersion = doc.Version,
                Slides = slidesCol,
                Author = doc.Options.AuthorName,
                Description = doc.Options.Description,
                IsDirty = false
            };
        }

        public static Document Map(this DocumentModel model)
        {
            List<Section> sectionsCopy = new List<Section>();
            // If no slide has a section, all slides go into one untitled section; otherwise the
            // unsectioned slides form the untitled section beside the others.
            if (model.Slides.Any() && model.Slides.All(s => s.Section == null))
            {
                // Placeholders are dropped here too, or they would reopen as blank slides.
                sectionsCopy.Add(new Section { IsDefault = true, Slides = model.Slides.Where(s => !(s is SlideEmptyModel)).Select(Map).ToArray() });
            }
            else
            {
                // GroupBy keeps the order in which sections first appear, and it merges slides of
                // one section even when they are not adjacent. If the model has no slides at all,
                // this yields no groups, so the document gets an empty Sections array. A section
                // whose only member is a placeholder still becomes a section, just with zero
                // slides.
                foreach (var modelSection in model.Slides.GroupBy(s => s.Section))
                {
                    // The null key holds the unsectioned slides; other sections copy only their
                    // title.
                    var newSection = modelSection.Key == null ? new Section { IsDefault = true } : Map(modelSection.Key);
                    var slides = modelSection.Where(s => !(s is SlideEmptyModel)).Select(Map);

                    newSection.Slides = slides.ToArray();
                    sectionsCopy.Add(newSection);
                }
            }

            // The model's Name fills both Name and Options.Title; the version is not set here.
            return new Document
            {
                Name = model.Name,
                Path = model.Path,
                Sections = sectionsCopy.ToArray(),
                Options = new DocumentOptions
                {
                    AuthorName = model.Author,
                    Description = model.Description,
                    Title = model.Name,
                    LastChangedAt = model.LastChangedAt
                }
            };
        }

        /// <summary>
        /// Each call takes a new id from the "slides" counter, so reloading a document renumbers
        /// its slides. A null title becomes String.Empty.
        /// </summary>
        public static SlideModel Map(this Slide slide)
		{
            var slideModel = new SlideModel
			{
				Id = ModelIdGenerator.GetInt("slides"),
                Title = string.IsNullOrEmpty(slide.Title) ? String.Empty : slide.Title,
				Description = slide.Description
			};
            if (slide.Image != null)
                slideModel.Drawings.AddRange(slide.Image.Annotations);

            // The image path is copied only when non-empty; otherwise slideModel.Image keeps the
            // path it was created with.
            if (slide.Image != null && !string.IsNullOrEmpty(slide.Image.Path))
                slideModel.Image.Path = slide.Image.Path;

            return slideModel;
		}

        public static SlideSectionModel Map(this Section section)
        {
            return new SlideSectionModel
            {
                Id = ModelIdGenerator.GetInt("sections"),
                Title = section.Title
            };
        }

        /// <summary>
        /// Only Title is copied, so a section from here is never IsDefault.
        /// </summary>
        public static Section Map(this SlideSectionModel model)
        {
            return new Section
            {
                Title = model.Title
            };
        }


        /// <summary>
        /// Annotations get a new list, so adding to or removing from Drawings later leaves the
        /// saved slide untouched, though the drawing objects themselves are shared.
        /// </summary>
        public static Slide Map(this SlideModel model)
        {
            var slide = new Slide
            {
                Title = model.Title,
                Description = model.Description
            };
            if (model.Image != null)
                slide.Image = new SlideImage
                {
                    Path = model.Image.Path,
                    Annotations = new List<GraphicsBase>(model.Drawings)
                };

            return slide;
        }
	}
}
