/*
 * A list box item for slides that adapts its template and size to the kind of data it shows. When
 * the template is applied, placeholder and empty-slide data switch the item into the "empty"
 * visual state, and the "maingrid" part is hidden for empty slides. During measuring, data outside
 * the SlideModel subclasses gets a fixed width-to-height ratio, and so does placeholder data.
 */
using System.Windows;
using System.Windows.Controls;
using Bobasoft.Presentation.Input;

using ProcessDocumentor.Metro.Models;


namespace ProcessDocumentor.Metro.Controls
{
    // Slides list box item class.
    [TemplatePart(Name = "maingrid", Type = typeof(FrameworkElement))]
    public class SlideListBoxItem : ListBoxItem
    {
        #region Private Fields

        /// <summary>
        /// Cached template part, set by OnApplyTemplate or lazily by Main.
        /// </summary>
        private FrameworkElement _main;

        #endregion

        #region Public Properties

        /// <summary>
        /// Falls back to a name lookup when OnApplyTemplate has not yet filled the cache.
        /// </summary>
        public FrameworkElement Main { get { return _main ?? (_main = this.FindName("maingrid") as FrameworkElement); } }

        #endregion

        #region Public Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Both placeholder and empty-slide data use the "empty" state, and switch to it
            // without transitions.
            if (this.DataContext is SlidePlaceholderModel || this.DataContext is SlideEmptyModel)
            {
                VisualStateManager.GoToState(this, "empty", false);
            }

            _main = this.GetTemplateChild<FrameworkElement>("maingrid");
            if (_main != null)
            {
                if (this.DataContext is SlideEmptyModel)
                {
                    // Hidden, unlike Collapsed, keeps the grid's layout space.
                    _main.Visibility = Visibility.Hidden;
                }
                else
                {
                    _main.Visibility = Visibility.Visible;
                }
            }
        }

        #endregion

        #region Protected Methods

        protected T GetTemplateChild<T>(string childName) where T : class
        {
            return base.GetTemplateChild(childName) as T;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (this.DataContext != null)
            {
                // IsSubclassOf is false for SlideModel itself, so a plain SlideModel also takes
                // this branch. For example, a width of 200 gives a size of 200 x 120. The base is
                // still measured with that size so that child elements get measured too.
                if (!this.DataContext.GetType().IsSubclassOf(typeof(SlideModel)) || this.DataContext is SlidePlaceholderModel)
                {
                    var sz = new Size(constraint.Width, constraint.Width * 0.6);
                    base.MeasureOverride(sz);
                    return sz;
                }
            }

            return base.MeasureOverride(constraint);
        }

        #endregion
    }
}
