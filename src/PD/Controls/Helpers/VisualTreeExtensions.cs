using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace PD.Controls.Helpers
{
    /// <summary>
    /// Visual tree look-ups used by the slide list: searches down and up the tree, and the child
    /// closest to a point.
    /// </summary>
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The first descendant of type T, depth first, so an outer match comes before the ones it
        /// holds. Null when there is none.
        /// </summary>
        public static T ChildByType<T>(this DependencyObject element) where T : DependencyObject
        {
            if (!(element is Visual || element is Visual3D))
                return null;
            var count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                var found = child as T ?? child.ChildByType<T>();
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// The element itself or its nearest ancestor of type T, or null.
        /// </summary>
        public static T ParentByType<T>(this DependencyObject element) where T : DependencyObject
        {
            while (element != null)
            {
                var found = element as T;
                if (found != null)
                    return found;
                element = GetParent(element);
            }
            return null;
        }

        /// <summary>
        /// True when parent is the element itself or one of its ancestors.
        /// </summary>
        public static bool IsHasParent(this DependencyObject element, DependencyObject parent)
        {
            if (parent == null)
                return false;
            while (element != null)
            {
                if (ReferenceEquals(element, parent))
                    return true;
                element = GetParent(element);
            }
            return false;
        }

        /// <summary>
        /// True when the element is shown and its top left or bottom right corner lies inside the
        /// container's bounds.
        /// </summary>
        public static bool IsUserVisible(this FrameworkElement element, FrameworkElement container)
        {
            if (!element.IsVisible || !element.IsDescendantOf(container))
                return false;
            var bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0, 0, element.ActualWidth, element.ActualHeight));
            var rect = new Rect(0, 0, container.ActualWidth, container.ActualHeight);
            return rect.Contains(bounds.TopLeft) || rect.Contains(bounds.BottomRight);
        }

        /// <summary>
        /// The child nearest to the point (in the parent's coordinates). isTop tells whether the point
        /// lies above (true) or below (false) it; otherwise isLeft whether it lies left or right of it;
        /// both stay null when the point is over the child.
        /// </summary>
        public static FrameworkElement FindClosestChildToPoint(this UIElement parent, IEnumerable<FrameworkElement> children, Point point, out bool? isTop, out bool? isLeft)
        {
            isTop = null;
            isLeft = null;
            FrameworkElement closest = null;
            var closestBounds = Rect.Empty;
            var best = double.MaxValue;
            foreach (var child in children)
            {
                Rect bounds;
                if (!TryGetBounds(child, parent, out bounds))
                    continue;
                var distance = Distance(bounds, point);
                if (distance < best)
                {
                    best = distance;
                    closest = child;
                    closestBounds = bounds;
                }
            }
            if (closest != null)
                GetSide(closestBounds, point, out isTop, out isLeft);
            return closest;
        }

        /// <summary>
        /// The first child that starts below the point, with isTop true. When no child starts below
        /// it, the lowest child with isTop false (the point comes after it).
        /// </summary>
        public static FrameworkElement FindClosestLowerChildToPoint(this UIElement parent, IEnumerable<FrameworkElement> children, Point point, out bool? isTop, out bool? isLeft)
        {
            isTop = null;
            isLeft = null;
            var placed = new List<Tuple<FrameworkElement, Rect>>();
            foreach (var child in children)
            {
                Rect bounds;
                if (TryGetBounds(child, parent, out bounds))
                    placed.Add(Tuple.Create(child, bounds));
            }
            if (placed.Count == 0)
                return null;
            var lower = placed.Where(p => p.Item2.Top > point.Y).OrderBy(p => p.Item2.Top).FirstOrDefault();
            if (lower != null)
            {
                isTop = true;
                return lower.Item1;
            }
            isTop = false;
            return placed.OrderBy(p => p.Item2.Top).Last().Item1;
        }

        /// <summary>
        /// The child of type T nearest to the point (in the panel's coordinates), or null.
        /// </summary>
        public static T ClosestChild<T>(this Panel panel, Point point) where T : FrameworkElement
        {
            if (panel == null)
                return null;
            T closest = null;
            var best = double.MaxValue;
            foreach (var child in panel.Children.OfType<T>())
            {
                Rect bounds;
                if (!TryGetBounds(child, panel, out bounds))
                    continue;
                var distance = Distance(bounds, point);
                if (distance < best)
                {
                    best = distance;
                    closest = child;
                }
            }
            return closest;
        }

        public static T LastOrDefaultChildByType<T>(this Panel panel) where T : UIElement
        {
            return panel == null ? null : panel.Children.OfType<T>().LastOrDefault();
        }

        public static T FirstOrDefaultChildByType<T>(this Panel panel) where T : UIElement
        {
            return panel == null ? null : panel.Children.OfType<T>().FirstOrDefault();
        }

        public static bool IsEmpty(this Panel panel)
        {
            return panel.Children.Count == 0;
        }

        /// <summary>
        /// Writes the visual tree below the element to the debug output (debug builds only).
        /// </summary>
        [Conditional("DEBUG")]
        public static void DisplayChildren(this DependencyObject element, string indent = "")
        {
            Debug.WriteLine(indent + element.GetType().Name);
            if (!(element is Visual || element is Visual3D))
                return;
            var count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
                VisualTreeHelper.GetChild(element, i).DisplayChildren(indent + "  ");
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            var parent = element is Visual || element is Visual3D ? VisualTreeHelper.GetParent(element) : null;
            return parent ?? LogicalTreeHelper.GetParent(element);
        }

        /// <summary>
        /// The child's bounds in the ancestor's coordinates; false for a child that is not laid out
        /// there or whose container is not shown (a collapsed section).
        /// </summary>
        private static bool TryGetBounds(FrameworkElement child, UIElement ancestor, out Rect bounds)
        {
            bounds = Rect.Empty;
            if (child == null || !child.IsDescendantOf(ancestor))
                return false;
            var container = VisualTreeHelper.GetParent(child) as UIElement;
            if (container != null && !container.IsVisible)
                return false;
            bounds = child.TransformToAncestor(ancestor).TransformBounds(new Rect(child.RenderSize));
            return true;
        }

        private static double Distance(Rect bounds, Point point)
        {
            var dx = point.X < bounds.Left ? bounds.Left - point.X : Math.Max(0, point.X - bounds.Right);
            var dy = point.Y < bounds.Top ? bounds.Top - point.Y : Math.Max(0, point.Y - bounds.Bottom);
            return Math.Sqrt(dx * dx + dy * dy);
        }

        private static void GetSide(Rect bounds, Point point, out bool? isTop, out bool? isLeft)
        {
            isTop = null;
            isLeft = null;
            if (point.Y < bounds.Top)
                isTop = true;
            else if (point.Y > bounds.Bottom)
                isTop = false;
            else if (point.X < bounds.Left)
                isLeft = true;
            else if (point.X > bounds.Right)
                isLeft = false;
        }
    }
}
