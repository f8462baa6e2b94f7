/*
 * A WPF list box of slides that keeps each slide's IsSelected flag in step with the box's
 * selection, builds its context menu at the moment it opens, and sends Delete to a model command.
 * Applying the template finds the root element named "Bd" and gives it a new SlideListBoxModel as
 * its DataContext, and the Model setter links that model back to this control. On a right click,
 * the clicked element is walked up to a slide item, a section group or the list itself and turned
 * into a click context that names the nearest slide or section and the click's position. That
 * context decides which of the model's four menu builders fills a freshly created ContextMenu and
 * which slides become selected. Model reads the template root, so it works only after
 * OnApplyTemplate has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

using PD.Controls.Helpers;
using ProcessDocumentor.Metro.Behaviors;
using ProcessDocumentor.Metro.Models;

using Bobasoft;

namespace ProcessDocumentor.Metro.Controls {
  public class SlideListBox : ListBox {
    public bool IsInDraggingMode { get; protected internal set; }

    /// <summary>
    /// A plain public delegate field rather than an event; RaiseDraggingFinished invokes it with
    /// EventArgs.Empty when it is set.
    /// </summary>
    public EventHandler DraggingFinished;

    private FrameworkElement _rootElement;
    private bool _isInitialized = false;

    /// <summary>
    /// The model lives as the DataContext of the template root, so template bindings see it; the
    /// getter casts, so any other DataContext type throws.
    /// </summary>
    public SlideListBoxModel Model {
      get => (SlideListBoxModel)_rootElement.DataContext;
      set {
        // Assigning the model that is already set does nothing, so InitializeInternal runs only
        // when a different model arrives.
        if(_rootElement.DataContext != value) {
          var current = _rootElement.DataContext as SlideListBoxModel;
          if(value != null) {
            // The new model is linked to this control and initialized before the old one is
            // unlinked and before it becomes the DataContext.
            value.Control = this;
            value.InitializeInternal();
          }
          if(current != null)
            current.Control = null;
          _rootElement.DataContext = value;
        }
      }
    }
    /// <summary>
    /// Does nothing for null, for items whose container has not been generated, or for items
    /// already visible to the user.
    /// </summary>
    public void ScrollIntoViewToTop(object item) {
      if(item == null)
        return;
      var container = ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
      if(container != null && !container.IsUserVisible(this)) {
        // Jumping to the bottom first means ScrollIntoView must then scroll upward to reach the
        // item, which leaves it at the top of the viewport instead of the bottom.
        var scroll = this.ChildByType<ScrollViewer>();
        if(scroll != null)
          scroll.ScrollToBottom();
        this.ScrollIntoView(item);
      }
    }
    public override void OnApplyTemplate() {
      base.OnApplyTemplate();
      // The template needs a FrameworkElement named "Bd"; otherwise _rootElement is null and the
      // Model assignment below fails.
      _rootElement = this.GetTemplateChild<FrameworkElement>("Bd");
      _isInitialized = true;
      // Each template application replaces the model with a new instance.
      Model = new SlideListBoxModel();
    }
    protected override void OnSelectionChanged(SelectionChangedEventArgs e) {
      // Every slide in the items source is cleared first and the selected ones are then set, so
      // slides that were just deselected lose the flag.
      var slides = this.SelectedItems.OfType<SlideModel>();
      var source = this.GetItemsSource();
      source.OfType<SlideModel>().ForEach(s => s.IsSelected = false);
      slides.ForEach(s => s.IsSelected = true);
      this.ScrollIntoView(slides.FirstOrDefault());
      base.OnSelectionChanged(e);
    }
    /// <summary>
    /// Makes the protected multi-selection setter available to callers, among them the context menu
    /// handler below.
    /// </summary>
    public void SetSelectedItems(IEnumerable selectedItems) {
      base.SetSelectedItems(selectedItems);
    }
    /// <summary>
    /// Every item is wrapped in a SlideListBoxItem; the click-context code depends on this to find
    /// items and their Main element.
    /// </summary>
    protected override DependencyObject GetContainerForItemOverride() {
      return new SlideListBoxItem();
    }
    protected override void OnContextMenuOpening(ContextMenuEventArgs e) {
      SlideClickContext ctx = BuildContextMenuClickContext(e);
      var itemCtx = ctx as SlideItemClickContext;
      if(itemCtx != null) {
        // Middle, or any position carrying the Left flag, gets the item menu; Top, Bottom or Right
        // alone gets the menu for the gap between slides.
        if(itemCtx.Position == Positions.Middle || itemCtx.Position.HasFlag(Positions.Left))
          BuildContextMenu(Model.BuildItemContextMenu(ctx));
        else
          BuildContextMenu(Model.BuildMiddleContextMenu(ctx));
      } else if(ctx is SlideSectionClickContext)
        BuildContextMenu(Model.BuildHeaderContextMenu(ctx));
      else
        BuildContextMenu(Model.BuildGlobalContextMenu(ctx));

      // The selection changes only when the context names target slides, and only the ones left by
      // FilterOnlyActualSlides; contexts with null or empty Selected leave it untouched.
      IEnumerable<SlideModel> sel = null;
      if(ctx.Selected != null && ctx.Selected.Any()) {
        sel = ctx.Selected.FilterOnlyActualSlides();
      }
      if(sel != null)
        this.SetSelectedItems(sel);
      
      base.OnContextMenuOpening(e);
    }
    /// <summary>
    /// The clicked element is resolved to the nearest slide item, then the nearest section group,
    /// and finally the list box itself.
    /// </summary>
    private SlideClickContext BuildContextMenuClickContext(ContextMenuEventArgs e) {
      var source = (FrameworkElement)e.OriginalSource;
      var parent = (FrameworkElement)source.ParentByType<SlideListBoxItem>();
      if(parent == null)
        parent = (FrameworkElement)source.ParentByType<GroupItem>();
      if(parent == null)
        parent = this;

      if(parent is SlideListBoxItem) {
        // A click inside the item's Main element, on data not of a type derived from SlideModel,
        // is a click on the slide itself; every other click inside an item counts as below it.
        if(!parent.DataContext.GetType().IsSubclassOf(typeof(SlideModel)) && source.IsHasParent(((SlideListBoxItem)parent).Main)) {
          IEnumerable<SlideModel> selected;
          var dc = parent.DataContext as SlideModel;
          // Clicking a slide that is part of the selection targets the whole selection; clicking
          // any other slide targets only that slide.
          if(this.SelectedItems != null)
            selected = this.SelectedItems.Contains(dc) ? this.SelectedItems.OfType<SlideModel>() : new[] { dc };
          else
            selected = new[] { dc };
          if(this.SelectedItems != null)
            return new SlideItemClickContext {
              ClosestElement = parent as SlideListBoxItem,
              ClosestSlide = dc,
              Position = Positions.Middle,
              Selected = selected
            };
        } else {
          return new SlideItemClickContext {
            ClosestElement = parent as SlideListBoxItem,
            ClosestSlide = parent.DataContext as SlideModel,
            Position = Positions.Bottom,
            Selected = null
          };
        }
      }
      if(parent is GroupItem) {
        // Only clicks inside a toggle button within a group, its header, give the section context;
        // its Selected holds every slide in the section, or null when the section has no panel or
        // no slides.
        var toogle = source.ParentByType<ToggleButton>();
        if(toogle != null) {
          var sp = parent.ChildByType<SlideStackPanel>();
          var selected = sp == null || sp.IsEmpty()
            ? null
            : sp.Children.OfType<SlideListBoxItem>().Select(i => i.DataContext).OfType<SlideModel>();
          return new SlideSectionClickContext {
            ClosestElement = parent as GroupItem,
            ClosestSection = ((CollectionViewGroup)parent.DataContext).Name as SlideSectionModel,
            Position = Positions.Middle,
            Selected = selected
          };
        }
      }
      // Every other click is placed by its distance to the slides.
      return FindClosestItemRelativeToClickedParent(e, parent);
    }
    private SlideClickContext FindClosestItemRelativeToClickedParent(ContextMenuEventArgs e, FrameworkElement parent) {
      bool? isLeft = null;
      bool? isTop = null;
      var sl = parent.ChildByType<SlideStackPanel>();
      // The cursor position is relative to the element clicked; the search works in parent's.
      var point = ((UIElement)e.OriginalSource).TranslatePoint(new Point(e.CursorLeft, e.CursorTop), parent);
      // A section without a slide panel has no slide near the cursor.
      var child = sl == null ? null : parent.FindClosestChildToPoint(sl.Children.OfType<SlideListBoxItem>().Select(l => l.Main), point, out isTop, out isLeft);
      if(child != null) {
        var pos = Positions.None;
        // No side reported means the point lies on the child (Middle); otherwise the vertical side
        // wins over the horizontal one when both are given.
        if(!isTop.HasValue && !isLeft.HasValue)
          pos = Positions.Middle;
        else if(isTop.HasValue)
          pos |= isTop.Value ? Positions.Top : Positions.Bottom;
        else
          pos |= isLeft.Value ? Positions.Left : Positions.Right;

        // On a slide or at its left edge, the context targets that one slide; data of a type
        // derived from SlideModel is reported as Bottom, so the gap menu is used for it.
        if(pos == Positions.Middle) {
          child = child.ParentByType<SlideListBoxItem>();
          var isActualSlide = !child.DataContext.GetType().IsSubclassOf(typeof(SlideModel));
          if(!isActualSlide) pos = Positions.Bottom;
          
          return new SlideItemClickContext {
            ClosestElement = (SlideListBoxItem)child,
            ClosestSlide = child.DataContext as SlideModel,
            Position = pos,
            Selected = new[] { child.DataContext as SlideModel }
          };
        }
        if((pos & Positions.Left) == Positions.Left) {
          child = child.ParentByType<SlideListBoxItem>();
          var isActualSlide = !child.DataContext.GetType().IsSubclassOf(typeof(SlideModel));
          if(!isActualSlide) pos = Positions.Bottom;

          return new SlideItemClickContext {
            ClosestElement = (SlideListBoxItem)child,
            ClosestSlide = child.DataContext as SlideModel,
            Position = pos,
            Selected = new[] { child.DataContext as SlideModel }
          };
        }
        // For Top, Bottom or Right the lower neighbouring slide is looked up again and the
        // position recomputed against it; Selected stays null, so the selection is not changed.
        child = parent.FindClosestLowerChildToPoint(sl.Children.OfType<SlideListBoxItem>().Select(l => l.Main), point, out isTop, out isLeft);
        child = child.ParentByType<SlideListBoxItem>();
        pos = Positions.None;
        if(!isTop.HasValue && !isLeft.HasValue)
          pos = Positions.Middle;
        else if(isTop.HasValue)
          pos |= isTop.Value ? Positions.Top : Positions.Bottom;
        else
          pos |= isLeft.Value ? Positions.Left : Positions.Right;
        var isLowerActualSlide = !child.DataContext.GetType().IsSubclassOf(typeof(SlideModel));
        if(!isLowerActualSlide) pos = Positions.Bottom;

        return new SlideItemClickContext {
          ClosestElement = child as SlideListBoxItem,
          ClosestSlide = child.DataContext as SlideModel,
          Position = pos,
          Selected = null
        };
      }
      this.DisplayChildren("");
      // An empty list has no slide to place the click by: the menu for the whole list.
      if(this.Items.Count == 0)
        return new SlideClickContext();
      // Without grouping, a click past the slides targets the end of the last slide; with grouping
      // it targets the last slide of the last section.
      if((this.ItemsSource as ICollectionView).GroupDescriptions.Count == 0) {
        var gPlace = this.ChildByType<SlideStackPanel>();
        var last = gPlace.LastOrDefaultChildByType<SlideListBoxItem>();
        return new SlideItemClickContext {
          ClosestElement = last,
          ClosestSlide = last.DataContext as SlideModel,
          Position = Positions.Bottom,
          Selected = null
        };
      } else {
        var gPlace = this.ChildByType<SlideStackPanel>();
        var last = gPlace.Children.OfType<GroupItem>().Last();
        var sPlace = last.ChildByType<SlideStackPanel>();
        var inner = sPlace.LastOrDefaultChildByType<SlideListBoxItem>();
        // A section without a slide panel, or without a slide in it, gets the section-header menu
        // instead of an item menu.
        if(inner == null) {
          return new SlideSectionClickContext {
            ClosestElement = last,
            ClosestSection = ((CollectionViewGroup)last.DataContext).Name as SlideSectionModel,
            Position = Positions.Middle,
            Selected = null
          };
        }
        return new SlideItemClickContext {
          ClosestElement = inner,
          ClosestSlide = inner.DataContext as SlideModel,
          Position = Positions.Bottom,
          Selected = null
        };
      }
    }
    /// <summary>
    /// A new menu replaces the previous one on every call; an item whose header is "-" becomes a
    /// separator.
    /// </summary>
    private void BuildContextMenu(IEnumerable<MenuItemModel> items) {
      var ctx = new ContextMenu();
      foreach(var item in items) {
        if(item.Header == "-")
          ctx.Items.Add(new Separator());
        else
          ctx.Items.Add(new MenuItem {
            Header = item.Header,
            Command = item.Command,
            CommandParameter = item.Argument,
            InputGestureText = item.InputGestureText
          });
      }
      ContextMenu = ctx;
    }
    protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e) {
      base.OnMouseDown(e);
      // Taking focus on any mouse press lets the Delete key work after the user clicks into the
      // list.
      this.Focus();
    }
    protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e) {
      // Delete hands the selected slides to the model's "slide.delete" command and marks the key
      // handled; base handling still runs afterward.
      if(e.Key == Key.Delete && this.SelectedItems.Count > 0) {
        var ctx = new SlideItemClickContext { Selected = this.SelectedItems.OfType<SlideModel>() };
        Model.Commands["slide.delete"].Execute(ctx);
        e.Handled =true;
      }
      base.OnKeyDown(e);
    }
    protected T GetTemplateChild<T>(string childName) where T : class {
      return GetTemplateChild(childName) as T;
    }
    protected internal void RaiseDraggingFinished() {
      if(this.DraggingFinished != null)
        this.DraggingFinished(this, EventArgs.Empty);
    }
  }
}
