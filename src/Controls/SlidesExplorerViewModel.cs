/*
 * Holds the slides shown by a slides explorer and a grouping view over them. OnSlidesChanged
 * replaces both together, so the view always wraps the same list as Slides, and a Section grouping
 * is added only when at least one slide has a section. SourceCollection reads that list back
 * through the view, so it needs OnSlidesChanged to have run first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using Bobasoft.Presentation;
using Bobasoft.Presentation.MVVM;
using Bobasoft.Presentation.MVVM.Commands;
using ProcessDocumentor.Metro.Models;

namespace ProcessDocumentor.Metro.Controls
{
    public class SlidesExplorerViewModel : ModelBase
    {
        private IEnumerable<SlideModel> _slides;
        private ListCollectionView _groupedSlides;

        public SlidesExplorerViewModel()
        {
        }

        public IEnumerable<SlideModel> Slides
        {
            get { return _slides; }
            set { SetProperty(ref _slides, value); }
        }

        public ListCollectionView GroupedSlides
        {
            get { return _groupedSlides; }
            set { SetProperty(ref _groupedSlides, value); }
        }

        internal SlidesExplorer Control { get; set; }

        internal IList<SlideModel> SourceCollection
        {
            // Before the first OnSlidesChanged call GroupedSlides is null, so reading this throws.
            get { return (IList<SlideModel>)GroupedSlides.SourceCollection; }
        }

        public void OnSlidesChanged(IEnumerable<SlideModel> slides)
        {
            Slides = slides;
            // The cast needs slides to implement IList; a lazy LINQ sequence fails here with an
            // invalid cast.
            GroupedSlides = new ListCollectionView((IList)slides);

            // Grouping is skipped when every slide's Section is null, and an empty list also stays
            // ungrouped.
            if (slides.Any(s => s.Section != null))
                GroupedSlides.GroupDescriptions.Add(new PropertyGroupDescription("Section"));
        }

        protected override void Initialize()
        {
            base.Initialize();

            InitializeEvents();
            InitializeCommands();
        }

        private void InitializeCommands()
        { 
        }

        private void InitializeEvents()
        {
        }
    }
}
