/*
 * Extension method that adds each item of a sequence to an ObservableCollection, in order, with
 * one Add call per item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BelbeRio.Extension
{
    public static class ObservableCollectionEx
    {
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                collection.Add(item);
            }
        }
    }
}
