/*
 * Holds a document's metadata and slides, and keeps an IsDirty flag plus a LastChangedAt time
 * stamp. EnableChangeTracking subscribes handlers to the model's own PropertyChanged, to the
 * Slides collection, and to each slide, its image and its drawings collection. Every handler ends
 * by setting IsDirty to true, and each IsDirty assignment stamps LastChangedAt.
 * DisableChangeTracking removes those subscriptions. Slides must be assigned before either method
 * is called.
 */
using Bobasoft;
using PD.Core.Models;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace ProcessDocumentor.Metro.Models
{
    public class DocumentModel : ObservableObject
    {
        private string _name;
        private string _description;
        private string _author;
        private string _path;
        private DocumentVersion _saveVersion;
        private bool _isDirty;
        private DateTime _lastChangedAt;

        public string Name
        {
            get { return _name; }
            set
            {
                // Marks the document dirty only when SetProperty reports that the value changed.
                if (SetProperty(ref _name, value, "Name"))
                {
                    IsDirty = true;
                }
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (SetProperty(ref _description, value, "Description"))
                {
                    IsDirty = true;
                }
            }
        }

        public string Author
        {
            get { return _author; }
            set
            {
                if (SetProperty(ref _author, value, "Author"))
                {
                    IsDirty = true;
                }
            }
        }

        public string Path
        {
            get { return _path; }
            set
            {
                // Setting Path does not itself mark the document dirty. IsSaved is derived from
                // Path, so its change is raised on every assignment.
                SetProperty(ref _path, value, "Path");
                RaisePropertyChanged("IsSaved");
            }
        }

        public bool IsSaved
        {
            get { return !String.IsNullOrEmpty(Path); }
        }

        public DocumentVersion SaveVersion
        {
            get { return _saveVersion; }
            set { SetProperty(ref _saveVersion, value, "SaveVersion"); }
        }

        public ObservableCollection<SlideModel> Slides { get; set; }

        public bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                // LastChangedAt is restamped on every assignment, including setting false or the
                // same value.
                SetProperty(ref _isDirty, value, "IsDirty");
                LastChangedAt = DateTime.Now;
            }
        }

        public DateTime LastChangedAt
        {
            get { return _lastChangedAt; }
            protected set { SetProperty(ref _lastChangedAt, value, "LastChangedAt"); }
        }

        /// <summary>
        /// Only slides that are already in Slides at this point get EnableDrawingsVersioning;
        /// slides added later receive only the event handlers in OnSlidesChanged.
        /// </summary>
        public void EnableChangeTracking()
        {
            // With tracking on, changes to properties that don't set IsDirty themselves, such as
            // Path or SaveVersion, still mark the document dirty through OnChanged.
            PropertyChanged += OnChanged;

            Slides.CollectionChanged += OnSlidesChanged;

            //attach image, slide and line change events.
            foreach (var slide in Slides)
            {
                if (slide.Image != null)
                {
                    slide.Image.PropertyChanged += OnImageChanged;
                }

                slide.PropertyChanged += OnSlideChanged;

                slide.Drawings.CollectionChanged += OnDrawingsChanged;
                slide.EnableDrawingsVersioning();
            }

        }

        public void DisableChangeTracking()
        {
            PropertyChanged -= OnChanged;
            Slides.CollectionChanged -= OnSlidesChanged;

            foreach (SlideModel slide in Slides)
            {
                if (slide.Image != null)
                {
                    slide.Image.PropertyChanged -= OnImageChanged;
                }
                slide.PropertyChanged -= OnSlideChanged;
                slide.Drawings.CollectionChanged -= OnDrawingsChanged;
            }
        }

        /// <summary>
        /// Any change to the collection marks the document dirty. Handlers are moved from removed
        /// slides to added ones, so only slides currently in the collection report their changes.
        /// </summary>
        private void OnSlidesChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            IsDirty = true;

            //attach slide change events.
            if (args.NewItems != null)
            {
                foreach (var slide in args.NewItems.OfType<SlideModel>())
                {
                    if (slide.Image != null)
                    {
                        slide.Image.PropertyChanged += OnImageChanged;
                    }
                    slide.PropertyChanged += OnSlideChanged;

                    slide.Drawings.CollectionChanged += OnDrawingsChanged;
                }
            }

            if (args.OldItems != null)
            {
                //remove slide change events
                foreach (var slide in args.OldItems.OfType<SlideModel>())
                {
                    if (slide.Image != null)
                    {
                        slide.Image.PropertyChanged -= OnImageChanged;
                    }

                    slide.PropertyChanged -= OnSlideChanged;

                    slide.Drawings.CollectionChanged -= OnDrawingsChanged;
                }
            }
        }

        private void OnChanged(object sender, PropertyChangedEventArgs e)
        {
            //ignore internal state
            if (e.PropertyName != "IsDirty" && e.PropertyName != "LastChangedAt")
            {
                IsDirty = true;
            }
        }

        void OnSlideChanged(object sender, PropertyChangedEventArgs e)
        {
            // When a slide gets a new image, the new image is subscribed so that its own property
            // changes also mark the document dirty.
            if (e.PropertyName == "Image")
            {
                var slide = sender as SlideModel;
                if (slide != null && slide.Image != null)
                    slide.Image.PropertyChanged += OnImageChanged;
            }
            IsDirty = true;
        }

        void OnImageChanged(object sender, PropertyChangedEventArgs e)
        {
            IsDirty = true;
        }

        private void OnDrawingsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsDirty = true;
        }

    }

}
