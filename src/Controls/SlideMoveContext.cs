/*
 * Holds a drag-position snapshot: the panel, the nearest item and that item's data context, where
 * to insert relative to it, and the target index. The properties are set only in the constructor
 * or by subclasses.
 */
namespace ProcessDocumentor.Metro.Controls
{
    // Slide move context class.
    public class SlideMoveContext
    {
        #region Class Constructors

        public SlideMoveContext(SlideStackPanel container, SlideListBoxItem closestItem, SlideInsertLocation insertLocation, int insertionIndex)
        {
            this.Container = container;
            this.ClosestItem = closestItem;
            // Copied at construction, so later data context changes on the item are not reflected.
            // closestItem must not be null.
            this.ClosestDataContext = closestItem.DataContext;
            this.InsertLocation = insertLocation;
            this.InsertionIndex = insertionIndex;
        }

        #endregion

        #region Public Properties

        public SlideStackPanel Container { get; protected set; }
        public SlideListBoxItem ClosestItem { get; protected set; }
        public object ClosestDataContext { get; protected set; }
        public SlideInsertLocation InsertLocation { get; protected set; }
        public int InsertionIndex { get; protected set; }

        #endregion
    }
}
