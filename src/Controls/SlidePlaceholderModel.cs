/*
 * Marks a slide-list entry as a placeholder; it adds nothing to SlideModel but its type.
 */
using ProcessDocumentor.Metro.Models;

namespace ProcessDocumentor.Metro.Controls
{
    // Slide place holder model class.
    public class SlidePlaceholderModel : SlideModel
    {
        #region Class Constructors

        public SlidePlaceholderModel()
        {
        }

        #endregion
    }
}
