/*
 * Adds helpers for bulk adding and removing items on observable collections, running an action on
 * each item of a sequence, and repositioning the first item that matches a predicate. MoveToEnd
 * and MoveToBeginning both go through Move. It also filters slide sequences down to slides that
 * are neither empty nor placeholder slides.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ProcessDocumentor.Metro.Models;

namespace ProcessDocumentor.Metro
{
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        public static void RemoveRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                // Remove drops only the first equal occurrence of each item, and items that are
                // not found are skipped without error.
                collection.Remove(item);
            }
        }

        public static void ForEach<T>(this IEnumerable<T> collection, Action<T> action)
        {
            foreach (var cur in collection)
            {
                action(cur);
            }
        }

        public static void MoveToEnd<T>(this Collection<T> collection, Predicate<T> itemSelector)
        {
            // With zero or one items there is nothing to move, so the predicate is never run; an
            // empty collection would otherwise make First in Move throw.
            if (collection.Count > 1)
            {
                collection.Move(itemSelector, collection.Count - 1);
            }
        }

        public static void MoveToBeginning<T>(this Collection<T> collection, Predicate<T> itemSelector)
        {
            collection.Move(itemSelector, 0);
        }

        public static void Move<T>(this Collection<T> collection, Predicate<T> itemSelector, int newIndex)
        {
            // First throws if nothing matches, and only the first match is moved. Because RemoveAt
            // shifts later items down, newIndex counts positions after removal: moving b from
            // index 1 to 3 in [a,b,c,d] gives [a,c,d] and then [a,c,d,b].
            var oldIndex = collection.IndexOf(collection.First(itemSelector.Invoke));
            if (oldIndex == newIndex) return;
            var itemToMove = collection[oldIndex];
            collection.RemoveAt(oldIndex);
            collection.Insert(newIndex, itemToMove);
        }

        /// <summary>
        /// Filter a collection of <see cref="SlideModel"/> so it returns only slides that are actually documenting something. 
        /// </summary>
        /// <param name="collection">An <see cref="IEnumerable{T}"/> with slides</param>
        public static IEnumerable<SlideModel> FilterOnlyActualSlides(this IEnumerable<SlideModel> collection)
        {
            return collection.Where(s => !(s is Controls.SlideEmptyModel) && !(s is Controls.SlidePlaceholderModel));
        }
    }
}
