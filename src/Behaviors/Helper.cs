using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PD.Controls.Helpers;
using ProcessDocumentor.Metro.Controls;
using ProcessDocumentor.Metro.Models;

namespace ProcessDocumentor.Metro.Behaviors
{
    /// <summary>
    /// Shared by the slide list and its drag-and-drop: the list behind the items, hit tests, and the
    /// placeholder that shows where dragged slides will land.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Pixels from the top or bottom edge of the list within which a drag scrolls it.
        /// </summary>
        private const double ScrollZone = 20d;

        /// <summary>
        /// The list the items come from: the source of a collection view, the items source itself,
        /// or the control's own items when no source is set.
        /// </summary>
        public static IList GetItemsSource(this ItemsControl itemsControl)
        {
            var source = itemsControl.ItemsSource;
            var view = source as ICollectionView;
            if (view != null)
                source = view.SourceCollection;
            return source as IList ?? itemsControl.Items;
        }

        /// <summary>
        /// The item container (a ListBoxItem) or section (GroupItem) under the point, the innermost
        /// first; null over empty space.
        /// </summary>
        public static UIElement GetItemContainerFromPoint(ItemsControl itemsControl, Point point)
        {
            var element = itemsControl.InputHitTest(point) as DependencyObject;
            while (element != null && !ReferenceEquals(element, itemsControl))
            {
                if (element is ListBoxItem || element is GroupItem)
                    return (UIElement)element;
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return null;
        }

        /// <summary>
        /// Takes the placeholders out of the panel's sections. With createEmpty, a section left with no
        /// item gets an empty item in the placeholder's place, so its header stays.
        /// </summary>
        public static void RefreshSlides(SlideStackPanel container, IList itemsSource, bool createEmpty)
        {
            if (container == null)
                return;
            var sections = container.Children.OfType<FrameworkElement>().Select(c => c.DataContext).OfType<SlideModel>().Select(s => s.Section).Distinct().ToList();
            foreach (var placeholder in itemsSource.OfType<SlidePlaceholderModel>().Where(p => sections.Contains(p.Section)).ToArray())
            {
                var index = itemsSource.IndexOf(placeholder);
                itemsSource.Remove(placeholder);
                if (createEmpty && !itemsSource.OfType<SlideModel>().Any(s => Equals(s.Section, placeholder.Section)))
                    itemsSource.Insert(index, new SlideEmptyModel { Section = placeholder.Section });
            }
        }

        /// <summary>
        /// Replaces the empty item of an empty section with a placeholder. The placeholder goes in
        /// first, so the section never runs out of items.
        /// </summary>
        public static void InsertPlaceholder(SlideStackPanel container, SlideListBox listbox)
        {
            var itemsSource = listbox.GetItemsSource();
            var empty = container.Children.OfType<FrameworkElement>().Select(c => c.DataContext).OfType<SlideEmptyModel>().FirstOrDefault();
            var index = empty == null ? -1 : itemsSource.IndexOf(empty);
            if (index < 0)
                return;
            itemsSource.Insert(index, new SlidePlaceholderModel { Section = empty.Section });
            itemsSource.Remove(empty);
        }

        /// <summary>
        /// Puts a placeholder in the closest slide's section, before or after it.
        /// </summary>
        public static void InsertPlaceholder(SlideStackPanel container, SlideListBox listbox, SlideModel closest, SlideInsertLocation location)
        {
            var itemsSource = listbox.GetItemsSource();
            var index = itemsSource.IndexOf(closest);
            if (index < 0)
                return;
            if (location == SlideInsertLocation.AtBottom)
                index++;
            itemsSource.Insert(index, new SlidePlaceholderModel { Section = closest.Section });
        }

        /// <summary>
        /// Null when the point (relative to the element) is above or below it; otherwise whether it is
        /// in the top half. Only the height counts: the drag pins the pointer to the list's middle.
        /// </summary>
        public static bool? IsPointInTopHalf(FrameworkElement element, Point point)
        {
            if (element == null || point.Y < 0 || point.Y > element.ActualHeight)
                return null;
            return point.Y < element.ActualHeight / 2;
        }

        /// <summary>
        /// Inserts the slides from index on, in the closest slide's section.
        /// </summary>
        public static void AddItem(SlideListBox listbox, SlideModel closest, int index, IList<SlideModel> slides)
        {
            var itemsSource = listbox.GetItemsSource();
            index = Math.Max(0, Math.Min(index, itemsSource.Count));
            foreach (var slide in slides)
            {
                slide.Section = closest != null ? closest.Section : null;
                itemsSource.Insert(index++, slide);
            }
        }

        /// <summary>
        /// True near the top edge, false near the bottom edge, null in between.
        /// </summary>
        public static bool? IsMousePointerAtTop(ItemsControl itemsControl, Point point)
        {
            if (point.Y < ScrollZone)
                return true;
            if (point.Y > itemsControl.ActualHeight - ScrollZone)
                return false;
            return null;
        }

        public static ScrollViewer FindScrollViewer(ItemsControl itemsControl)
        {
            return itemsControl.ChildByType<ScrollViewer>();
        }
    }
}
