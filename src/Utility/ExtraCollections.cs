using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Utility
{
    /// <summary>
    /// Provides convenience methods applying to <see langword="IEnumerables<T>"/>
    /// </summary>
    internal static class ExtraCollections
    {
        /// <summary>
        /// List cache specifically for empty collections.
        /// </summary>
        private static class EmptyListCache<T>
        {
            public static IList<T> ReadOnlyList = new List<T>(0).AsReadOnly();
        }

        /// <summary>
        /// Immutable list cache for fixed enum values.
        /// </summary>
        private static class EnumValueListCached<T>
        where T : struct, IConvertible
        {
            /// <summary>
            /// Built once per enum type, on first use. Values come out in the order Enum.GetValues
            /// returns.
            /// </summary>
            public static IList<T> ReadOnlyList = ((T[])Enum.GetValues(typeof(T))).Cast<T>().ToList().AsReadOnly();
        }

        /// <summary>
        /// Returns a readonlylist singleton that is immutable that is empty.
        /// </summary>
        public static IList<T> EmptyList<T>()
        {
            return EmptyListCache<T>.ReadOnlyList;
        }

        /// <summary>
        /// Returns a readonlylist singleton of the values of the given enum that is immutable.
        /// </summary>
        public static IList<T> GetEnumValues<T>()
        where T : struct, IConvertible
        {
            return EnumValueListCached<T>.ReadOnlyList;
        }

        /// <summary>
        /// Returns the number of elements in this IEnumerable. Uses a backdoor check to access Count directly depending on the type of the underlying source.
        /// </summary>
        public static int Count(this IEnumerable source)
        {
            if (source == null) { return 0; }
            // An ICollection reports its count directly without being enumerated.
            if (source is ICollection ic) { return ic.Count; }
            int count = 0;
            foreach (var element in source) { count++; }
            return count;
        }

        /// <summary>
        /// Performs set equals comparison.
        /// </summary>
        public static bool HasSameContents<T>(this IList<T> list, IList<T> otherList)
        {
            // Each element is checked for membership in the other list, so duplicates are not
            // counted. For example, [a,a,b] and [a,b,b] compare as equal. The cost is quadratic.
            if (list == null || otherList == null || list.Count != otherList.Count) { return false; }

            for (int i = 0; i < list.Count; i++)
            {
                if (!otherList.Contains(list[i])) { return false;}
            }

            for (int i = 0; i < otherList.Count; i++)
            {
                if (!list.Contains(otherList[i])) { return false; }
            }

            return true;
        }

        /// <summary>
        /// Performs element by element equals comparison, returns true only if corresponding elements pairs match.
        /// </summary>
        public static bool HasSameContentsOrdered<T>(this IList<T> list, IList<T> otherList)
        {
            if (list == null || otherList == null || list.Count != otherList.Count) { return false; }

            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] == null)
                {
                    if (otherList[i] != null) { return false; }
                }
                else
                {
                    // When IEquatable<T> is implemented, both that Equals and object.Equals must
                    // agree for the element pair to match.
                    if (list[i] is IEquatable<T> equatable)
                    {
                        if (!equatable.Equals(otherList[i])) { return false; }
                    }

                    if (!list[i].Equals(otherList[i])) { return false; }
                }
            }

            return true;
        }

        /// <summary>
        /// Performs contains check safely in case the list is null.
        /// </summary>
        public static bool ContainsSafe<T>(this IList<T> list, T item)
        {
            if (list == null) { return false; }
            return list.Contains(item);
        }

        /// <summary>
        /// Keeps elements of the list that match the predicate, removes all others. Discards null lists silently.
        /// </summary>
        public static IList<T> KeepWhere<T>(this IList<T> list, Func<T, bool> predicate)
        {
            if (list != null && predicate != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (!predicate(list[i]))
                    {
                        // In-place compaction: kept elements shift down over the first rejected
                        // slot, then the tail is trimmed from the end. This is linear and avoids
                        // repeated shifts from middle removals.
                        var offset = i++;

                        for (; i < list.Count; i++)
                        {
                            if (predicate(list[i]))
                            {
                                list[offset] = list[i];
                                offset++;
                            }
                        }

                        // Removing from the end means no element is shifted during the trim.
                        for (; i > offset; list.RemoveAt(--i)) { }

                        break;
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Removes all instances of the given object from the list (not just the first one).
        /// </summary>
        public static IList<T> RemoveAll<T>(this IList<T> list, T element)
        where T : class
        {
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    // Compares references, since T is a class and no Equals is called.
                    if (list[i] == element)
                    {
                        var offset = i++;

                        for (; i < list.Count; i++)
                        {
                            if (list[i] != element)
                            {
                                list[offset] = list[i];
                                offset++;
                            }
                        }

                        for (; i > offset; list.RemoveAt(--i)) { }

                        break;
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Removes all items in the list matching the given predicate (not just the first one).
        /// </summary>
        public static IList<T> RemoveAll<T>(this IList<T> list, Func<T, bool> predicate)
        {
            if (list != null && predicate != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (predicate(list[i]))
                    {
                        var offset = i++;

                        for (; i < list.Count; i++)
                        {
                            if (!predicate(list[i]))
                            {
                                list[offset] = list[i];
                                offset++;
                            }
                        }

                        for (; i > offset; list.RemoveAt(--i)) { }

                        break;
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Performs Union, as in union type operation like add to add dictionaries, replaces old KV pairs with new KV pair in the destination dictionary that have
        /// same key values. Is now basically an alias to set value.
        /// </summary>
        public static Dictionary<TKey, TVal> Add<TKey, TVal>(this Dictionary<TKey, TVal> destDictionary, Dictionary<TKey, TVal> sourceDictionary)
        {
            foreach (var kvPair in sourceDictionary) { destDictionary[kvPair.Key] = kvPair.Value; }
            return destDictionary;
        }

        /// <summary>
        /// Returns whether the source collection contains all the elements in the second collection based on pointer comparison of underlying elements.
        /// </summary>
        public static bool ContainsAll<T>(this IList<T> list, IList<T> otherList)
        where T : class
        {
            // An empty or null list of required items is always contained. Duplicates in otherList
            // need only one match each.
            if (otherList == null || otherList.Count == 0) { return true; }
            if (list == null || list.Count < otherList.Count) { return false; }

            for (int i = 0; i < otherList.Count; i++)
            {
                var itemSeenInList = false;
                for (int j = 0; j < list.Count; j++)
                {
                    if (list[j] == otherList[i])
                    {
                        itemSeenInList = true;
                        break;
                    }
                }
                if(!itemSeenInList) { return false; }
            }

            return true;
        }

        /// <summary>
        /// Determines if the element is present in the tested collection, if it is not, it is added to both the tested collection and the other collection, otherwise nothing happens.
        /// </summary>
        public static void AddToBothIfNotPresentInLatter<T>(T item, ICollection<T> collection, ICollection<T> testedCollection)
        {
            if (!testedCollection.Contains(item))
            {
                testedCollection.Add(item);
                collection.Add(item);
            }
        }

        /// <summary>
        /// Determines if the element is present in the set, if it is not, it is added to both the set and the collection, otherwise nothing happens.
        /// </summary>
        public static void AddToBothIfNotPresentInSet<T>(this T item, ICollection<T> collection, HashSet<T> set)
        {
            if (set.Add(item)) { collection.Add(item); }
        }

        /// <summary>
        /// Reverses the key->value relationship to a value->key relationship for the given specified value, returns key if it is in the dictionary, otherwise default value.
        /// </summary>
        public static TKey ReverseLookup<TKey, TVal>(this Dictionary<TKey, TVal> map, TVal value)
        {
            var comparer = EqualityComparer<TVal>.Default;
            // A default value, such as null or 0, is never looked up and always returns
            // default(TKey). When several keys share the value, the first in enumeration order is
            // returned.
            if (comparer.Equals(value, default(TVal))) { return default(TKey); }
            foreach (var kvPair in map) { if (comparer.Equals(value, kvPair.Value)) { return kvPair.Key; } }
            return default(TKey);
        }
    }
}
