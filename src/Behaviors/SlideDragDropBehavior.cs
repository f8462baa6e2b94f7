using System.Linq;
using Bobasoft;
using Bobasoft.Presentation;
using PD.Controls.Helpers;
using ProcessDocumentor.Metro.Controls;
using ProcessDocumentor.Metro.Helpers;
using ProcessDocumentor.Metro.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;

namespace ProcessDocumentor.Metro.Behaviors
{
  public class SlideDragDropBehavior : System.Windows.Interactivity.Behavior<SlideListBox>
  {
    //]################################################################################################################
    #region ==============================  F I E L D S
    //]################################################################################################################

    private readonly Type DragDropContextType = typeof( SlideDragContext<SlideModel> );

    private bool _isMouseDown;
    private Point _dragStartPosition;
    private bool _isDragging;
    private bool _isDraggingInsideListBox;
    private SlideDragAdorner _dragAdorner;
    private bool _isSelectionHandled;
    private ListBoxItem _itemClicked;
    private Point _itemPosition;
    private Point _beginPosition;
    private SlideMoveContext _lastMoveContext;
    private PD.Core.Messaging.IMessenger _messenger;

    #endregion


    //]################################################################################################################
    #region ==============================  C O N S T R U C T O R
    //]################################################################################################################

    /// <summary>
    /// default ctor.
    /// </summary>
    public SlideDragDropBehavior()
    {
      // The messenger stays null in the designer, where no container is set up.
      if(!ClientEnvironment.IsInDesignMode)
        _messenger = IoC.Resolve<PD.Core.Messaging.IMessenger>();
    }
    #endregion


    //]################################################################################################################
    #region ==============================  P R O P E R T I E S
    //]################################################################################################################

    /// <summary>
    /// the template used to render the drag adorner.
    /// </summary>
    public DataTemplate DataTemplate { get; set; }

    #endregion


    //]################################################################################################################
    #region ==============================  M E T H O D S
    //]################################################################################################################

   
    /// <summary>
    /// called when the behavior is attached to a [AssociatedObject]. This override basicly will ensure everything is wired up with events.
    /// </summary>
    protected override void OnAttached()
    {
      AssociatedObject.AllowDrop = true;
      Subscribe();
   }

    /// <summary>
    /// subscribes to all the required events on the [AssociatedObject]
    /// </summary>
    private void Subscribe()
    {
      AssociatedObject.GiveFeedback += OnGiveFeedback;
      AssociatedObject.PreviewQueryContinueDrag += OnPreviewQueryContinueDrag;
      AssociatedObject.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
      AssociatedObject.PreviewMouseMove += OnPreviewMouseMove;
      AssociatedObject.PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
      AssociatedObject.PreviewDragEnter += OnPreviewDragEnter;
      AssociatedObject.PreviewDragOver += OnPreviewDragOver;
      // Handlers on the main window follow the preview and catch drops anywhere in the window, not
      // only over the list.
      Application.Current.MainWindow.PreviewDragOver += OnRootPreviewDragOver;
      Application.Current.MainWindow.DragOver += OnRootDragOver;
      AssociatedObject.PreviewDragLeave += OnPreviewDragLeave;
      AssociatedObject.DragLeave += OnDragLeave;
      AssociatedObject.Drop += OnDrop;
      Application.Current.MainWindow.Drop += OnDrop;
    }

    /// <summary>
    /// called when the left mousebutton is pressed on the [AssociatedObject]
    /// </summary>
    /// <param name="sender"><see cref="object"/> the sender.</param>
    /// <param name="e"><see cref="MouseButtonEventArgs"/> the event args.</param>
    private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      var listbox = sender as SlideListBox;
      if(listbox != null)
      {
        var mousePosition = e.GetPosition(listbox);
        _itemClicked = Helper.GetItemContainerFromPoint(listbox, mousePosition) as ListBoxItem;
        if(_itemClicked == null) return;

        _isMouseDown = true;
        _dragStartPosition = mousePosition;
        _beginPosition = e.GetPosition(Application.Current.MainWindow);
        _isSelectionHandled = false;

        var allowsMultipleSelection = listbox.SelectionMode == SelectionMode.Extended || listbox.SelectionMode == SelectionMode.Multiple;
        if (allowsMultipleSelection)
        {
          // Clicking an already selected slide without modifiers keeps the whole selection so that
          // it can be dragged together. Reducing the selection to the clicked slide is left to
          // mouse up, which does it only when no drag started.
          if(_itemClicked.IsSelected &&
             !KeyboardHelper.IsCtrlKeyDown() &&
             !KeyboardHelper.IsShiftKeyDown())
          {
            _isSelectionHandled = true;
            e.Handled = true;
            listbox.Focus();
          }
        }
      }
    }

    /// <summary>
    /// called when the mouse is being moved on the [AssociatedObject]
    /// </summary>
    /// <param name="sender"><see cref="object"/> the sender.</param>
    /// <param name="e"><see cref="MouseEventArgs"/> the event args.</param>
    private void OnPreviewMouseMove(object sender, MouseEventArgs e)
    {
      if(_isMouseDown)
      {
        var listbox = sender as SlideListBox;
        if(listbox != null)
        {
          var mousePosition = e.GetPosition(listbox);
          // The drag starts once the pointer has moved 2 device-independent units from where the
          // button went down.
          if( // Detect whether movement exceeds threshold to determine drag attempt
              ( !_isDragging && Math.Abs(mousePosition.X - _dragStartPosition.X) >= 2d) || Math.Abs(mousePosition.Y - _dragStartPosition.Y) >= 2d)
          {
            DragStarted(listbox);
          }
        }
      }
    }

    /// <summary>
    /// called when the left mousebutton is up on the [AssociatedObject]
    /// </summary>
    /// <param name="sender"><see cref="object"/> the sender.</param>
    /// <param name="e"><see cref="MouseButtonEventArgs"/> the event args.</param>
    private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      var listbox = sender as SlideListBox;
      if(listbox != null)
      {
        // Completes the deferred single selection from mouse down, but only for a click that did
        // not turn into a drag.
        if(!_isDragging && _isSelectionHandled
            && !KeyboardHelper.IsCtrlKeyDown() && !KeyboardHelper.IsShiftKeyDown())
        {
          var mousePosition = e.GetPosition(listbox);
          var container = Helper.GetItemContainerFromPoint(listbox, mousePosition) as ListBoxItem;
          if(container != null)
          {
            listbox.SetSelectedItems( new[]{ container.DataContext } );
          }

        }
        ResetState();
      }
    }

    /// <summary>
    /// called when the drag drop query is continued
    /// </summary>
    /// <param name="sender"><see cref="object"/> the sender.</param>
    /// <param name="e"><see cref="QueryContinueDragEventArgs"/> the event args.</param>
    private void OnPreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
    {
      // Escape cancels the drag. DoDragDrop then returns None, which triggers the order restore in
      // DragStarted.
      if(e.EscapePressed)
      {
        e.Action = DragAction.Cancel;
        ResetState();
        DetachAdorners();
        e.Handled = true;
      }
    }

    /// <summary>
    /// starts the drag drop opperation.
    /// </summary>
    /// <param name="listbox"><see cref="SlideListBox"/> the list.</param>
    private void DragStarted(SlideListBox listbox)
    {
      var context = BuildDragDropContext(listbox);
      // The offsets place the floating preview slightly right of and below the clicked item's
      // top-left corner. UpdateDragAdorner moves it from here by the pointer's travel since mouse
      // down.
      _itemPosition = _itemClicked.TransformToAncestor(listbox).Transform(new Point()); 
      _itemPosition = new Point(_itemPosition.X+21, _itemPosition.Y+7);
      
      _isDragging = true;
      listbox.IsInDraggingMode = true;
      // This call blocks until the drag ends, so the lines after it run once per drag as cleanup.
      // A result of None means nothing accepted the drop, and the original order is restored.
      var effects = DragDrop.DoDragDrop( Application.Current.MainWindow, context, DragDropEffects.Move);

      if (effects == DragDropEffects.None)
        OnDragCanceling(listbox, context);

      ResetState();
      listbox.IsInDraggingMode = false;
      listbox.RaiseDraggingFinished();
    }

    private SlideDragContext<SlideModel> BuildDragDropContext(SlideListBox listbox)
    {
      var selected = listbox.SelectedItems.OfType<SlideModel>().FilterOnlyActualSlides().ToList();
      var clickedItem = _itemClicked.DataContext as SlideModel;
      var itemsSource = Helper.GetItemsSource(listbox).OfType<SlideModel>().FilterOnlyActualSlides().ToList();

      // Records each selected slide's index among real slides only, together with its section id.
      // Both the cancel restore and the moved message depend on these values.
      var mapping = selected
                      .Select(s => new { s, index = itemsSource.IndexOf(s) })
                      .Select(a => new SlideDragContext<SlideModel>.SlideDragEntry(a.index, a.s, a.s.Section != null ? (int?)a.s.Section.Id : null))
                      .ToList();

      return new SlideDragContext<SlideModel>(clickedItem, selected, mapping, _itemClicked);
    }


    /// <summary>
    /// called when the drag drop just started or when entering the window.
    /// </summary>
    /// <param name="sender"><see cref="object"/> the sender.</param>
    /// <param name="e"><see cref="DragEventArgs"/> the event args.</param>
    private void OnPreviewDragEnter(object sender, DragEventArgs e)
    {
      var listbox = sender as SlideListBox;
      if(listbox != null)
      {
        listbox.DisplayChildren();
        if(e.Data.GetDataPresent(DragDropContextType))
        {
          var context = e.Data.GetData(DragDropContextType) as SlideDragContext<SlideModel>;
          // Drag enter can fire again when the pointer re-enters the list. The flag on the shared
          // context makes the removal of the dragged slides happen only once per drag.
          if(context.HasEntered) return;
          context.HasEntered = true;
          InitializeDragAdorner(listbox, context, _itemPosition);

          var itemsSource = Helper.GetItemsSource(listbox);
          // Takes every selected slide out of the list, one section at a time, so the list shows
          // the gap the drag leaves. A section left with no slides gets a single filler item at
          // the lowest index its slides held, so the section header stays visible as a drop
          // target.
          foreach(var group in context.Selected.GroupBy(s => s.Section))
          {
            var firstSlide = group.First();
            var indexToReplace = itemsSource.IndexOf(firstSlide);
            var isCurrentlyDragged = false;

            foreach(var s in group)
            {
              // The group holding the clicked slide, wherever it stands in it, gets the placeholder.
              isCurrentlyDragged |= s.Equals(context.DataContext);
              // The lowest index across the group is where the filler goes. If the first slide was
              // not found, the start is -1, the minimum stays -1, and no filler is inserted.
              indexToReplace = Math.Min(indexToReplace, itemsSource.IndexOf(s));
              itemsSource.Remove(s);
            }

            if(indexToReplace != -1)
            {
              var count = itemsSource.OfType<SlideModel>().Count(i => i.Section == firstSlide.Section);
              if(count == 0)
              {
                if(isCurrentlyDragged)
                  itemsSource.Insert(indexToReplace, new SlidePlaceholderModel {Section = firstSlide.Section});
                else
                  itemsSource.Insert(indexToReplace, new SlideEmptyModel {Section = firstSlide.Section});
              }
            }
          }
          var point = e.GetPosition(listbox);
          // The X coordinate is pinned to the horizontal centre of the list so that hit testing
          // always finds an item row, wherever the pointer sits across the width.
          point = new Point(listbox.ActualWidth / 2, point.Y);
          _lastMoveContext = BuildMoveContext(listbox, point, e);
        }
        e.Handled = true;
      }
    }

    /// <summary>
    /// called when the mouse is hovering over a [AssociatedObject]
    /// </summary>
    /// <param name="sender"><see cref="object"/> the sender.</param>
    /// <param name="e"><see cref="DragEventArgs"/> the event args.</param>
    private void OnPreviewDragOver(object sender, DragEventArgs e)
    {
      if(e.Data.GetDataPresent(DragDropContextType))
      {
        var listbox = sender as SlideListBox;
        if(listbox != null)
        {
          var itemsSource = Helper.GetItemsSource(listbox);
          _isDraggingInsideListBox = true;
          var point = e.GetPosition(listbox);
          point = new Point(listbox.ActualWidth / 2, point.Y);
          var moveContext = BuildMoveContext(listbox, point, e);

          if(moveContext != null)
          {
            if(moveContext.ClosestItem != null)
            {
              // When the pointer moves into another section panel, the old panel's placeholder is
              // cleared first so that only one placeholder shows at a time.
              if(_lastMoveContext != null && !Equals(_lastMoveContext.Container, moveContext.Container))
              {
                Helper.RefreshSlides(_lastMoveContext.Container, itemsSource, true);
                _lastMoveContext = null;
              }
              if(moveContext.ClosestDataContext is SlideEmptyModel)
              {
                Helper.InsertPlaceholder(moveContext.Container, listbox);
              }
              else if(!(moveContext.ClosestDataContext is SlidePlaceholderModel))
              {
                var stackPanel = moveContext.Container;
                var closestItem = moveContext.ClosestItem;
                var index = stackPanel.Children.IndexOf(closestItem);
                // Moves to the neighbour on the side where the slide would be inserted, clamped to
                // the ends of the panel, to check whether a placeholder already sits there.
                if(moveContext.InsertLocation == SlideInsertLocation.AtTop && index > 0)
                    index--;
                else if(moveContext.InsertLocation == SlideInsertLocation.AtBottom && (index + 1) < stackPanel.Children.Count)
                    index++;

                // A filler already beside the insert point means the placeholder is in place, so
                // it is redrawn only when the hovered item or the half changes.
                if(!((SlideListBoxItem)stackPanel.Children[index]).DataContext.GetType().IsSubclassOf(typeof(SlideModel)))
                {
                  if(_lastMoveContext != null)
                  {
                    if(!Equals(_lastMoveContext.ClosestItem, moveContext.ClosestItem) || _lastMoveContext.InsertLocation != moveContext.InsertLocation)
                    {
                      Helper.RefreshSlides(moveContext.Container, itemsSource, false);
                      Helper.InsertPlaceholder(moveContext.Container, listbox, (SlideModel)moveContext.ClosestDataContext, moveContext.InsertLocation);
                    }
                  }
                  if(_lastMoveContext == null)
                  { 
                    Helper.InsertPlaceholder(moveContext.Container, listbox, (SlideModel)moveContext.ClosestDataContext, moveContext.InsertLocation);
                  }
                }
              }
              _lastMoveContext = moveContext;
            }
          }
          else if(_lastMoveContext!=null)
          {
            Helper.RefreshSlides(_lastMoveContext.Container, itemsSource, true);
            _lastMoveContext = null;
          }
          
          HandleDragScrolling(listbox, e);
          e.Handled = true;
        }
      }  
    }

    /// <summary>
    /// refreshes the currently available empty sections based on the slides in the collection
    /// </summary>
    /// <param name="itemsSource"><see cref="IList"/> list of items yay.</param>
    private void RefreshItemSource(IList itemsSource, bool createEmpty = true)
    {
      var slides = itemsSource.OfType<SlideModel>();
      // Walks only instances of types derived from SlideModel, which here are the placeholder and
      // empty-section items, not plain slides. The array copy lets the list be changed while
      // iterating.
      foreach(var item in slides.Where(i => i.GetType().IsSubclassOf(typeof (SlideModel))).Select(i => i).ToArray())
      {
        // True when this filler is the last item left in its section. Only then is an
        // empty-section item put back in its place, and only if createEmpty is set.
        var isLastInSection = slides.Count(i => Equals(i.Section, item.Section)) == 1;
        var itemIndex = itemsSource.IndexOf(item);
        itemsSource.Remove(item);
        if(isLastInSection)
        {
          if(createEmpty)
          {
            itemsSource.Insert(itemIndex, new SlideEmptyModel{Section = item.Section});
          }
        }
      }
    }

    /// <summary>
    /// builds a move context based on a listbox and mouse position.
    /// </summary>
    /// <param name="listbox"><see cref="SlideListBox"/> the list.</param>
    /// <param name="position"><see cref="Point"/> the position.</param>
    /// <returns><see cref="SlideMoveContext"/> build around the <paramref name="listbox"/> and mouse <paramref name="position"/></returns>
    private SlideMoveContext BuildMoveContext(SlideListBox listbox, Point position, DragEventArgs e)
    {
      var itemsSource = Helper.GetItemsSource(listbox);
      var hoverElement = Helper.GetItemContainerFromPoint(listbox, position);
      if(hoverElement is SlideListBoxItem)
      {
        var closestItem = hoverElement as SlideListBoxItem;
        var mousePositionInHoverElementItem = e.GetPosition(hoverElement);
        // Pointer in the top half inserts before the hovered slide, and in the bottom half after
        // it. The index is then one past the slide, so for a slide at 4 the bottom half gives 5.
        var isInTopHalf =  mousePositionInHoverElementItem.Y < ((FrameworkElement)hoverElement).ActualHeight / 2;
        var container = ((SlideListBoxItem)hoverElement).ParentByType<SlideStackPanel>();
        var index = itemsSource.IndexOf(closestItem.DataContext);
        if(!isInTopHalf)
          index++;
        return new SlideMoveContext(container, closestItem, isInTopHalf ? SlideInsertLocation.AtTop : SlideInsertLocation.AtBottom, index);
      }
      if(hoverElement is GroupItem)
      {
        var hoverToggleButton = hoverElement.ChildByType<ToggleButton>();
        var mousePositionInHoverElementToggleButton = e.GetPosition(hoverToggleButton);
        // Null means the pointer is not over the section header toggle, in which case the closest
        // slide inside the section is used.
        var isInTopHalf = Helper.IsPointInTopHalf(hoverToggleButton, mousePositionInHoverElementToggleButton);
        if(isInTopHalf != null)
        {
          var parentStackPanel = hoverElement.ParentByType<SlideStackPanel>();
          // Over the header of the first section there is no earlier section, so the drop goes to
          // the top of that section.
          if(Equals(parentStackPanel.Children[0], hoverElement))
          {
            //we are the first item of the source panel...
            var innerStackPanel = hoverElement.ChildByType<SlideStackPanel>();
            var insertElement = innerStackPanel.FirstOrDefaultChildByType<SlideListBoxItem>();
            var insertIndex = itemsSource.IndexOf(insertElement.DataContext);
            return new SlideMoveContext(innerStackPanel, insertElement, SlideInsertLocation.AtTop, insertIndex);
          }
          if(isInTopHalf.Value)
          {
            var index = parentStackPanel.Children.IndexOf(hoverElement);
            // The top half of any later header means the end of the previous section.
            var previousStackPanel = parentStackPanel.Children[index - 1].ChildByType<SlideStackPanel>();
            if(previousStackPanel == null)
              throw new InvalidOperationException();

            var insertElement = previousStackPanel.LastOrDefaultChildByType<SlideListBoxItem>();
            var insertIndex = itemsSource.IndexOf(insertElement.DataContext) + 1;
            return new SlideMoveContext(previousStackPanel, insertElement, SlideInsertLocation.AtBottom, insertIndex);
          }
          else
          {
            var innerStackPanel = hoverElement.ChildByType<SlideStackPanel>();
            var insertElement = innerStackPanel.FirstOrDefaultChildByType<SlideListBoxItem>();
            var insertIndex = itemsSource.IndexOf(insertElement.DataContext);
            return new SlideMoveContext(innerStackPanel, insertElement, SlideInsertLocation.AtTop, insertIndex);
          }
        }
        else
        {
          var innerStackPanel = hoverElement.ChildByType<SlideStackPanel>();
          var insertElement = innerStackPanel.ClosestChild<SlideListBoxItem>(e.GetPosition(innerStackPanel));
          if(insertElement != null)
          {
            var insertIndex = itemsSource.IndexOf(insertElement.DataContext);
            return new SlideMoveContext(innerStackPanel, insertElement, SlideInsertLocation.AtTop, insertIndex);
          }
        }
      }
      // Fallback when the pointer is past every item: append after the last slide of the last
      // section. Returns null when there are no slides at all.
      var stackPanel = listbox.ChildByType<SlideStackPanel>();
      var lastGroup = stackPanel.LastOrDefaultChildByType<GroupItem>();
      if(lastGroup != null)
      {
        stackPanel = lastGroup.ChildByType<SlideStackPanel>();
      }
      var lastItem = stackPanel.LastOrDefaultChildByType<SlideListBoxItem>();
      if(lastItem != null)
      {
        var insertIndex = itemsSource.IndexOf(lastItem.DataContext) + 1;
        return new SlideMoveContext(stackPanel, lastItem, SlideInsertLocation.AtBottom, insertIndex);
      }
      return null;
    }

    /// <summary>
    /// called when the mouse is hovering over the main window
    /// </summary>
    /// <param name="sender"><see cref="object"/> the sender.</param>
    /// <param name="e"><see cref="DragEventArgs"/> the event args.</param>
    private void OnRootPreviewDragOver(object sender, DragEventArgs e)
    {
      if(e.Data.GetDataPresent(DragDropContextType))
      {
        var point = e.GetPosition(Application.Current.MainWindow);
        UpdateDragAdorner(point);
      }
    }

    /// <summary>
    /// called when the mouse is hovering over the main window
    /// </summary>
    /// <param name="sender"><see cref="object"/> the sender.</param>
    /// <param name="e"><see cref="DragEventArgs"/> the event args.</param>
    private void OnRootDragOver(object sender, DragEventArgs e)
    {
      if(_isDraggingInsideListBox)
      {
        _isDraggingInsideListBox = false;
      }
    }

    /// <summary>
    /// called before the content is leaving the listbox
    /// </summary>
    /// <param name="sender"><see cref="object"/> the sender.</param>
    /// <param name="e"><see cref="DragEventArgs"/> the event args.</param>
    private void OnPreviewDragLeave(object sender, DragEventArgs e)
    {
    }

    private void OnDragCanceling(SlideListBox listbox, SlideDragContext<SlideModel> context)
    {
      if(_lastMoveContext != null)
      {
        _lastMoveContext = null;
      }
      // Strips the placeholders (a section they leave empty keeps an empty-section item). The
      // stored original indexes count only real slides.
      RefreshItemSource(Helper.GetItemsSource(listbox));
      
      var itemsSource = Helper.GetItemsSource(listbox);
      // Restores the slides in ascending original index so that each insert lands at the position
      // it held before the drag; inserting a higher index first would shift the lower ones. For
      // example, slides taken from indexes 2 and 5 go back as 2 then 5, and 5 is only correct once
      // 2 is already in place. Each goes right after the real slide that preceded it; a slide that
      // opened its section goes before the section's first item (its empty-section item when the
      // drag emptied it), so an empty section standing between keeps its place.
      foreach(var entry in context.OriginalMapping.OrderBy(m => m.OriginalIndex))
      {
        var actual = itemsSource.OfType<SlideModel>().FilterOnlyActualSlides().ToList();
        var previous = entry.OriginalIndex == 0 ? null : actual[entry.OriginalIndex - 1];
        var first = itemsSource.OfType<SlideModel>().FirstOrDefault(s => s.Section == entry.Slide.Section);
        var index = previous == null ? 0 : itemsSource.IndexOf(previous) + 1;
        if(first != null && (previous == null || previous.Section != entry.Slide.Section))
          index = itemsSource.IndexOf(first);
        itemsSource.Insert(index, entry.Slide);
      }
      // Drops the empty-section items of sections that got their slides back.
      RefreshItemSource(itemsSource);

      listbox.SetSelectedItems(context.Selected);
    }

    /// <summary>
    /// called when the content is leaving the listbox
    /// </summary>
    /// <param name="sender"><see cref="object"/> the sender.</param>
    /// <param name="e"><see cref="DragEventArgs"/> the event args.</param>
    private void OnDragLeave(object sender, DragEventArgs e)
    {
      e.Handled = true;
    }

    /// <summary>
    /// called when give feedback is called on the listbox
    /// </summary>
    /// <param name="sender"><see cref="object"/> the sender.</param>
    /// <param name="e"><see cref="GiveFeedbackEventArgs"/> the event args.</param>
    private void OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
    {
    }

    /// <summary>
    /// called when the a drop occured on the [AssociatedObject]
    /// </summary>
    /// <param name="sender"><see cref="object"/> the sender.</param>
    /// <param name="e"><see cref="DragEventArgs"/> the event args.</param>
    private void OnDrop(object sender, DragEventArgs e)
    {
      DetachAdorners();
      var listbox = sender as SlideListBox;
      if(listbox != null)
      {
        if(e.Data.GetDataPresent(DragDropContextType))
        {
          var context = e.Data.GetData(DragDropContextType) as SlideDragContext<SlideModel>;
          var point = e.GetPosition(listbox);
          point = new Point(listbox.ActualWidth / 2, point.Y);
          _lastMoveContext = BuildMoveContext(listbox, point, e);

          // Inserts the dragged slides at the index worked out for the current pointer position,
          // and then reselects them.
          Helper.AddItem(listbox, (SlideModel)_lastMoveContext.ClosestDataContext, _lastMoveContext.InsertionIndex, context.Selected);
          listbox.SetSelectedItems(context.Selected);

          // Clean-up.
          RefreshItemSource(Helper.GetItemsSource(listbox));
          
          // Prepare the new mapping.
          var finalSlides = Helper.GetItemsSource(listbox).OfType<SlideModel>().FilterOnlyActualSlides().ToList();
          // Fills in each entry's section and index after the move, counted among real slides
          // only, to match the original indexes.
          foreach(var entry in context.OriginalMapping)
          {
            // Throws if a dragged slide is no longer in the list; every dragged slide is expected
            // to have been inserted again above.
            var slide = finalSlides.First(s => s.Id == entry.SlideId);
            entry.NewSectionId = slide.Section!=null ? (int?)slide.Section.Id : null;
            entry.NewIndex = finalSlides.IndexOf(slide);
          }

          var message = new Messages.Document.SlideMovedMessage(context.OriginalMapping.ToArray(), _lastMoveContext.InsertionIndex);
          _messenger.Publish("msg.document.slidemoved", message);

          _lastMoveContext = null;
        }
        else
        {
          e.Effects = DragDropEffects.None;
        }
        e.Handled = true;
      }
      else if(e.Data.GetDataPresent(DragDropContextType))
      {
        var context = e.Data.GetData(DragDropContextType) as SlideDragContext<SlideModel>;
        OnDragCanceling(AssociatedObject, context);
      }
    }

    /// <summary>
    /// Resets all instance variables its set to default values.
    /// </summary>
    private void ResetState()
    {
      _isMouseDown = false;
      _isDragging = false;
      DetachAdorners();
    }

    /// <summary>
    /// Handles the drag scrolling. Automaticly scrolls the list up or down when dragging above or under the viewport
    /// </summary>
    /// <param name="itemsControl"><see cref="ItemsControl"/> the list.</param>
    /// <param name="e"><see cref="DragEventArgs"/> the event args.</param>
    private static void HandleDragScrolling(ItemsControl itemsControl, DragEventArgs e)
    {
      var isAtTop = Helper.IsMousePointerAtTop(itemsControl, e.GetPosition(itemsControl));
      if(isAtTop != null)
      {
        var sv = Helper.FindScrollViewer(itemsControl);
        // Scrolls 10 units per drag-over event, and only when the viewer scrolls by pixels and its
        // vertical bar is showing.
        if(sv != null && !sv.CanContentScroll && sv.ComputedVerticalScrollBarVisibility == Visibility.Visible)
        { 
          if(isAtTop.Value)
            sv.ScrollToVerticalOffset(sv.VerticalOffset - 10);
          else
            sv.ScrollToVerticalOffset(sv.VerticalOffset + 10);
          e.Effects = DragDropEffects.Scroll;
        }
      }
    }

    /// <summary>
    /// initializes the drag adorner.
    /// </summary>
    /// <param name="itemsControl"><see cref="ItemsControl"/> the list.</param>
    /// <param name="dragData"><see cref="object"/> the drag data context</param>
    /// <param name="startPosition"><see cref="Point"/> the start position.</param>
    private void InitializeDragAdorner(ItemsControl itemsControl, SlideDragContext<SlideModel> dragData, Point startPosition)
    {
      // The preview is created only when a template is set, and only once per drag.
      if(DataTemplate != null && _dragAdorner == null)
      {
        var layer = AdornerLayer.GetAdornerLayer(itemsControl);
        _dragAdorner = new SlideDragAdorner(dragData, DataTemplate, itemsControl, layer);
        _dragAdorner.UpdatePosition(startPosition.X, startPosition.Y);
      }
    }

    /// <summary>
    /// Updates the drag adorner coridinates
    /// </summary>
    /// <param name="currentPosition">The position where the mouse is currently located</param>
    private void UpdateDragAdorner(Point currentPosition)
    {
      if(_dragAdorner != null)
      {
        // The preview follows the pointer's offset from where the button went down, measured in
        // main window coordinates.
        var deltaH = currentPosition.X - _beginPosition.X;
        var deltaV = currentPosition.Y - _beginPosition.Y;
        _dragAdorner.UpdatePosition(_itemPosition.X + deltaH, _itemPosition.Y + deltaV);
      }
    }

    /// <summary>
    /// detaches and destroys the drag adorner.
    /// </summary>
    private void DetachAdorners()
    {
      if(_dragAdorner != null)
      {
        _dragAdorner.Destroy();
        _dragAdorner = null;
      }
    }

    /// <summary>
    /// unsubscribes from all the events on the [AssociatedObject]
    /// </summary>
    private void Unsubscribe()
    {
      AssociatedObject.GiveFeedback -= OnGiveFeedback;
      AssociatedObject.PreviewQueryContinueDrag -= OnPreviewQueryContinueDrag;
      AssociatedObject.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
      AssociatedObject.PreviewMouseMove -= OnPreviewMouseMove;
      AssociatedObject.PreviewMouseLeftButtonUp -= OnPreviewMouseLeftButtonUp;
      AssociatedObject.PreviewDragEnter -= OnPreviewDragEnter;
      AssociatedObject.PreviewDragOver -= OnPreviewDragOver;
      AssociatedObject.PreviewDragLeave -= OnPreviewDragLeave;
      AssociatedObject.DragLeave -= OnDragLeave;
      AssociatedObject.Drop -= OnDrop;
      Application.Current.MainWindow.PreviewDragOver -= OnRootPreviewDragOver;
      Application.Current.MainWindow.DragOver -= OnRootDragOver;
      Application.Current.MainWindow.Drop -= OnDrop;
    }
    #endregion

    protected override void OnDetaching()
    {
      Unsubscribe();
    }
  }
}
