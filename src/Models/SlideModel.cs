/*
 * Holds one slide's title, description, category, image, section and drawing list, and raises
 * change notifications through SetProperty. While drawings versioning is on, each drawing takes an
 * id from ModelIdGenerator under the key "drawings" plus the slide Id: added and replacing items
 * take ids, and removed, replaced and reset items give theirs back. _drawingsCopy mirrors the list
 * after each change, so a Reset, whose event carries no old items, can still return the ids of
 * what was cleared. Clone copies the image, section and drawings, and leaves versioning off on the
 * copy.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using PD.Controls;
using ProcessDocumentor.Metro.Helpers;

namespace ProcessDocumentor.Metro.Models
{
    [System.Diagnostics.DebuggerDisplay("Id = {Id}")]
    public class SlideModel : Bobasoft.ObservableObject
    {
        private string _title;
        private string _description;
        private string _category;
		private ImageModel _image;
        private SlideSectionModel _section;
        /// <summary>
        /// The section held before the last assignment that SetProperty reported as a change; while
        /// this is still null, any assignment records the current section, even one that changes
        /// nothing.
        /// </summary>
        internal SlideSectionModel _prevSection;
        private ObservableCollection<GraphicsBase> _drawings;
        /// <summary>
        /// Snapshot of the drawing list taken after every change; a Reset event carries no
        /// OldItems, so only this array tells which ids to return.
        /// </summary>
        private GraphicsBase[] _drawingsCopy;

        protected bool _isVersioningEnabled;

        public SlideModel()
        {
            Id = int.MinValue;
            _drawings = new ObservableCollection<GraphicsBase>();
            _drawingsCopy = new GraphicsBase[0];
            _title = string.Empty;
            _description = string.Empty;
            _image = new ImageModel();
        }

        public int Id { get; set; }
        public string Title { get { return _title; } set { SetProperty(ref _title, value, "Title"); } }
        public string Description { get { return _description; } set { SetProperty(ref _description, value, "Description"); } }
        public string Category { get { return _category; } set { SetProperty(ref _category, value, "Category"); } }
		public ImageModel Image { get { return _image; } protected set { SetProperty(ref _image, value, "Image"); } }

        public SlideSectionModel Section
        {
            get { return _section; }
            set
            {
                var prevSection = _section;
                if(SetProperty(ref _section, value, "Section") || _prevSection == null)
                    _prevSection = prevSection;
            }
        }
        
        public ObservableCollection<GraphicsBase> Drawings
        {
            get
            {
                return _drawings;
            }
            protected set
            {
                SetProperty(ref _drawings, value, "Drawings");
                // The snapshot follows the new list, so a later Reset returns the ids of these
                // items, not those of the list it replaced.
                _drawingsCopy = value.ToArray();
            }
        }

        public bool IsSelected { get; set; }
        
        public SlideModel Clone()
        {
            // MemberwiseClone shares the image, section and drawing references, so the next lines
            // swap each of them for a copy.
            SlideModel model = (SlideModel)this.MemberwiseClone();
            model._isVersioningEnabled = false;
			model.Image = Image.Clone();
            // With this cleared, the Section setter below always records a value: the clone's
            // _prevSection ends up as this slide's own Section object, not its copy.
            model._prevSection = null;
            model.Section = Section != null ? Section.Clone() : null;
            // The new collection has no CollectionChanged handler, which matches the versioning
            // flag cleared above; the clone keeps the same Id and so the same generator key.
            model.Drawings = new ObservableCollection<GraphicsBase>(this.Drawings.Select(d => d.Clone()));

            return model;
        }

        public void EnableDrawingsVersioning()
        {
            if (!_isVersioningEnabled)
            {
                foreach (var item in _drawings)
                {
                    // Existing drawings are renumbered from this slide's key before the handler is
                    // attached, so each item in the list holds an id taken from the generator.
                    item.Id = ModelIdGenerator.GetInt("drawings" + Id);
                }
                Drawings.CollectionChanged += this.OnCollectionChanged;
                _isVersioningEnabled = true;
            }
        }

        public void DisableDrawingsVersioning()
        {
            if (_isVersioningEnabled)
            {
                Drawings.CollectionChanged -= this.OnCollectionChanged;
                // Releases the generator state for this slide's key in one call instead of
                // returning each drawing's id.
                ModelIdGenerator.RemoveQueue("drawings" + Id);
                _isVersioningEnabled = false;
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The key is built from Id at event time, e.g. Id 7 gives "drawings7", so changing Id
            // while versioning is on moves later ids to another key.
            var key = "drawings" + Id;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (GraphicsBase g in e.NewItems.OfType<GraphicsBase>())
                    {
                        g.Id = ModelIdGenerator.GetInt(key);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (GraphicsBase g in e.OldItems.OfType<GraphicsBase>())
                    {
                        ModelIdGenerator.ReturnInt(key, g.Id);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (GraphicsBase g in e.OldItems.OfType<GraphicsBase>())
                    {
                        ModelIdGenerator.ReturnInt(key, g.Id);
                    }
                    foreach (GraphicsBase g in e.NewItems.OfType<GraphicsBase>())
                    {
                        g.Id = ModelIdGenerator.GetInt(key);
                    }
                    break;
                // After Clear on a list of three drawings, e.OldItems is null, so the three ids
                // come from the snapshot taken after the previous change.
                case NotifyCollectionChangedAction.Reset:
                    foreach (GraphicsBase g in _drawingsCopy)
                    {
                        ModelIdGenerator.ReturnInt(key, g.Id);
                    }
                    break;
            }
            // Runs after every action, Move included, so the next Reset sees the current items.
            _drawingsCopy = _drawings.ToArray();
        }
    }
}
