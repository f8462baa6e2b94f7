/*
 * Holds the state of slide list interactions: a drag context sized from the dragged list item,
 * holding the dragged model, the selection and a per-slide record of its original index and
 * section, plus click contexts naming the selection and the closest item or section with a
 * position. Drag values are fixed at construction, except HasEntered and each entry's new index
 * and section, which callers set during the drag.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using ProcessDocumentor.Metro.Models;

namespace ProcessDocumentor.Metro.Controls
{
    public class SlideDragContext
    {

        public SlideDragContext(ListBoxItem draggingItem)
        {
            // The size is the item's rendered size less fixed margins, so a 128 by 64 item gives
            // 100 by 50. ActualWidth and ActualHeight are zero before layout, so an unmeasured
            // item yields negative values.
            this.Width = draggingItem.ActualWidth - 28;
            this.Height = draggingItem.ActualHeight - 14;
        }

        #region Properties (2) 

        public double Width { get; set; }

        public double Height { get; set; }

        #endregion Properties 
    }
    public class SlideDragContext<TModel>:SlideDragContext
    {
        #region Constructors (1) 
        public SlideDragContext(TModel dataContext, IList<TModel> selected, List<SlideDragEntry> originalMapping,ListBoxItem draggingItem):base(draggingItem)
        {
            this.DataContext = dataContext;
            this.Selected = selected;
            this.OriginalMapping = originalMapping;
            // The count flags are read once from Selected, so later changes to that list do not
            // update them. A null selection throws here.
            this.IsTwoAndMore = this.Selected.Count >= 2;
            this.IsThreeAndMore = this.Selected.Count >= 3;
            this.ItemsCount = this.Selected.Count;
        }
        #endregion Constructors 
        #region Properties (7) 

        public TModel DataContext { get; protected set; }

        public IList<TModel> Selected { get; protected set; }

        public List<SlideDragEntry> OriginalMapping { get; protected set; }

        public bool IsTwoAndMore { get; protected set; }

        public bool IsThreeAndMore { get; protected set; }

        public int ItemsCount { get; protected set; }

        /// <summary>
        /// Starts false and is the only drag-context property that outside code may set.
        /// </summary>
        public bool HasEntered { get; set; }

        #endregion Properties 

        #region Structs (1) 

        public class SlideDragEntry
        {

            public SlideDragEntry(int originalIndex, SlideModel slide, int? previousSectionId)
            {
                this.OriginalIndex = originalIndex;
                this.Slide = slide;
                // The id is copied when the entry is made, so it keeps its value even if the
                // slide's Id changes later. A null slide throws here.
                this.SlideId = slide.Id;
                this.PreviousSectionId = previousSectionId;
            }

            #region Properties (6) 

            public int OriginalIndex { get; protected set; } //Information about original position is also stored within slide.
            /// <summary>
            /// Store original id, because Slides might be rebinded after sections and slides were moved.
            /// </summary>
            public int SlideId { get; protected set; }

            public SlideModel Slide { get; protected set; }
            /// <summary>
            /// Non binding parameter.
            /// Contains information about previous section. Null if it's outside.
            /// Need to remember to update slides that were in the list.
            /// </summary>
            public int? PreviousSectionId { get; protected set; }

            /// <summary>
            /// Stays null until a caller sets it. With NewIndex, which is 0 until set, it records
            /// where the slide lands, next to the original values.
            /// </summary>
            public int? NewSectionId { get; set; }

            public int NewIndex { get; set; }

            #endregion Properties 
        }
        #endregion Structs 
    }
    public class SlideClickContext
    {
        #region Properties (1) 

        public IEnumerable<SlideModel> Selected { get; set; }

        #endregion Properties 
    }
    public class SlideItemClickContext : SlideClickContext
    {
        #region Properties (3) 

        public SlideListBoxItem ClosestElement { get; set; }

        public SlideModel ClosestSlide { get; set; }

        public Positions Position { get; set; }

        #endregion Properties 
    }

    public class SlideSectionClickContext : SlideClickContext
    {
        #region Properties (3) 

        public System.Windows.Controls.GroupItem ClosestElement { get; set;}

        public SlideSectionModel ClosestSection { get; set; }

        public Positions Position { get; set; }

        #endregion Properties 
    }
}
