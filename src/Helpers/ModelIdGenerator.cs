/*
 * Hands out small integer ids from named pools and takes them back for reuse. Each pool is created
 * on first use and kept in a static dictionary until RemoveQueue drops it; nothing here locks that
 * shared state. GetInt reuses the first id in the list that is not in use, or else makes one above
 * the current maximum. Returning an id marks it free and re-sorts the list by return time, newest
 * first, so the most recently returned id is handed out next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ProcessDocumentor.Metro.Helpers
{
    public static class ModelIdGenerator
    {
        [DebuggerDisplay("Id = {Id}, InUse = {InUse}")]
        public class ModelId<T>
        {
            public ModelId(T id)
            {
                Id = id;
            }

            public T Id { get; protected set; }
            public bool InUse { get; set; }
            public DateTime ReturnedAt { get; set; }
        }

        private static Dictionary<string, List<ModelId<int>>> _intQueues = new Dictionary<string, List<ModelId<int>>>();

        public static int GetInt(string queue)
        {
            var q = GetQueue(queue);

            var id = GetNextId(q);
            id.InUse = true;

            return id.Id;
        }

        public static void ReturnInt(string queue, int id)
        {
            var q = GetQueue(queue);

            ReturnId(q, id);
        }

        public static void ReturnInt(string queue, int[] ids)
        {
            var q = GetQueue(queue);

            foreach (var id in ids)
            {
                ReturnId(q, id);
            }
        }

        public static void RemoveQueue(string queue)
        {
            _intQueues.Remove(queue);
        }

        private static List<ModelId<int>> GetQueue(string queue)
        {
            List<ModelId<int>> modelIds;

            if (!_intQueues.TryGetValue(queue, out modelIds))
            {
                modelIds = new List<ModelId<int>>();
                _intQueues.Add(queue, modelIds);
            }

            return modelIds;
        }

        private static ModelId<int> GetNextId(List<ModelId<int>> queue)
        {
            foreach (var id in queue.Where(id => !id.InUse))
            {
                return id;
            }

            // New ids only ever extend past the maximum: with 0, 1 and 2 all in use, the new id is
            // 3, and only freed ids are reused.
            var modelId = new ModelId<int>(queue.Count == 0 ? 0 : queue.Max(q => q.Id) + 1);
            queue.Add(modelId);
            return modelId;
        }

        private static void ReturnId(List<ModelId<int>> queue, int id)
        {
            var modelId = queue.FirstOrDefault(m => Equals(m.Id, id));

            if (modelId != null)
            {
                modelId.InUse = false;
                // The offset in ticks equals the count of free ids, this one included, so ids
                // returned within the same clock tick still sort apart. For example, with two ids
                // free the time is pushed 2 ticks ahead.
                modelId.ReturnedAt = DateTime.Now.AddTicks(queue.Count(q => !q.InUse));
                queue.Sort((x, y) => y.ReturnedAt.CompareTo(x.ReturnedAt));
            }
            else
            {
                // Returning an id that was never handed out from this pool throws; returning a
                // free id again does not throw.
                throw new InvalidOperationException("Didn't find id");
            }
        }
    }
}
