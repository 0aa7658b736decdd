/*
 * Small collection helpers: In tests membership through LINQ Contains, and AddRange appends each
 * item to any ICollection, skipping a null source.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObdaLin.Base
{
    public static class IEnumerableExtensions
    {
        public static bool In<T>(this T obj, IEnumerable<T> li) => li.Contains(obj);

        public static void AddRange<T>(this ICollection<T> coll, IEnumerable<T> ie)
        {
            if (ie != null)
                foreach (T item in ie)
                    coll.Add(item);
        }
    }
}
