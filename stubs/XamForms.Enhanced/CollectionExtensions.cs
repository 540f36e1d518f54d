// Stand-in for the XamForms.Enhanced package: AddRange on an ObservableCollection.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace XamForms.Enhanced.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>Adds the items in order; each add is announced, so bound views follow.</summary>
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            if (collection == null) throw new ArgumentNullException(nameof(collection));
            // Copied first, so items drawn from the collection itself are not read while it changes.
            foreach (var item in (items ?? throw new ArgumentNullException(nameof(items))).ToList())
            {
                collection.Add(item);
            }
        }
    }
}
