using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using ProcessDocumentor.Metro.Behaviors;
using ProcessDocumentor.Metro.Models;

namespace ProcessDocumentor.Metro.Controls
{
    /// <summary>
    /// The main page's slide list. Its DataContext is the MainPageViewModel: the list shows its
    /// Slides (grouped by section through SlidesExplorerViewModel) and keeps its selection in step
    /// with its Slide.
    /// </summary>
    public partial class SlidesExplorer : UserControl
    {
        #region Private Fields

        private readonly SlidesExplorerViewModel _model;
        private MainPageViewModel _mainModel;
        private SlideDragDropBehavior _dragDropBehavior;

        #endregion

        #region Constructors

        public SlidesExplorer()
        {
            InitializeComponent();

            _model = new SlidesExplorerViewModel { Control = this };
            _model.InitializeInternal();
            slideListBox.DataContext = _model;
            slideListBox.GroupStyle.Add((GroupStyle)FindResource(new ComponentResourceKey(typeof(SlideListBox), "SectionGroupStyle")));

            slideListBox.SelectionChanged += OnListSelectionChanged;
            slideListBox.DraggingFinished += (sender, args) => UpdateSlide(null);
            DataContextChanged += OnDataContextChanged;
            Loaded += OnLoaded;
        }

        #endregion

        #region Public Methods

        public void ScrollToSelectedItem()
        {
            var slide = _mainModel != null ? _mainModel.Slide : null;
            slideListBox.ScrollIntoViewToTop(slide ?? slideListBox.SelectedItem);
        }

        /// <summary>
        /// Gives the keyboard focus to the list, so the Delete key reaches it.
        /// </summary>
        public new bool Focus()
        {
            return slideListBox.Focus();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The drag-and-drop behaviour hooks Application.Current.MainWindow when attached. The main
        /// page is built while the splash screen is still the main window, so it is attached once,
        /// when the list is first shown.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_dragDropBehavior != null)
                return;
            _dragDropBehavior = new SlideDragDropBehavior
                                    {
                                        DataTemplate = (DataTemplate)FindResource(new ComponentResourceKey(typeof(SlideDragAdorner), "SlideDragTemplate"))
                                    };
            Interaction.GetBehaviors(slideListBox).Add(_dragDropBehavior);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_mainModel != null)
                _mainModel.PropertyChanged -= OnMainModelPropertyChanged;
            _mainModel = e.NewValue as MainPageViewModel;
            if (_mainModel == null)
                return;
            _mainModel.PropertyChanged += OnMainModelPropertyChanged;
            OnSlidesChanged();
            SelectSlide(_mainModel.Slide);
        }

        private void OnMainModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Slides")
                OnSlidesChanged();
            else if (e.PropertyName == "Slide")
                SelectSlide(_mainModel.Slide);
        }

        private void OnSlidesChanged()
        {
            if (_mainModel.Slides != null)
                _model.OnSlidesChanged(_mainModel.Slides);
        }

        /// <summary>
        /// Selects the model's slide unless it is already among the selected ones; no slide clears
        /// the selection.
        /// </summary>
        private void SelectSlide(SlideModel slide)
        {
            if (slide == null)
            {
                if (slideListBox.SelectedItems.Count > 0)
                    slideListBox.UnselectAll();
            }
            else if (!slideListBox.SelectedItems.Contains(slide))
            {
                slideListBox.SelectedItem = slide;
            }
        }

        /// <summary>
        /// While slides are dragged they leave the list for a while, so the model's slide is only
        /// updated once the drag is over.
        /// </summary>
        private void OnListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!ReferenceEquals(e.OriginalSource, slideListBox) || slideListBox.IsInDraggingMode)
                return;
            UpdateSlide(e.AddedItems.OfType<SlideModel>().FilterOnlyActualSlides().LastOrDefault());
        }

        /// <summary>
        /// The slide just added to the selection becomes the model's slide; otherwise the model keeps
        /// its slide while it stays selected, or takes the first selected one (or none).
        /// </summary>
        private void UpdateSlide(SlideModel added)
        {
            if (_mainModel == null)
                return;
            var selected = slideListBox.SelectedItems.OfType<SlideModel>().FilterOnlyActualSlides().ToList();
            if (added == null || !selected.Contains(added))
                added = selected.Contains(_mainModel.Slide) ? _mainModel.Slide : selected.FirstOrDefault();
            _mainModel.Slide = added;
        }

        #endregion
    }
}
