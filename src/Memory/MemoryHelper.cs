/*
 * Static helpers and extension methods for lists, dictionaries and enums, built mostly on indexed
 * loops, using pooled lists or sets where a new collection is needed. Methods named Get... return
 * a PooledList the caller owns and should dispose, while the matching Append... variants write
 * into a list the caller supplies. Enum names are cached per enum type the first time an enum
 * helper is used for that type.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory.Collections;



namespace Telmetra.StarDynasties.Engine.Memory
{
    public static class MemoryHelper
    {
        #region New Value Carrier stuff

        /// <summary>
        /// Built once per T. EmptyList returns this same read-only instance to every caller.
        /// </summary>
        private static class EmptyListCache<T>
        {
            public static IList<T> ReadOnlyList = new PooledEnumeratorList<T>(0).AsReadOnly();
        }

        public static IList<T> EmptyList<T>()
        {
            return EmptyListCache<T>.ReadOnlyList;
        }


        #endregion

        #region Helper Methods and Extension Methods

        /// <summary>
        /// Both type arguments must be given, e.g. list.Contains&lt;object, string&gt;(). Returns
        /// true if any element is a U, and false for a null list.
        /// </summary>
        public static bool Contains<T, U>(this IList<T> list)
        {
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i] is U)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Disposes each IDisposable element and then clears the list, which must be non-null. The
        /// pooled-object reset finds this method by name through reflection, so renaming it breaks
        /// that lookup.
        /// </summary>
        public static void DisposeContentsAndClear<T>(this IList<T> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] is IDisposable)
                {
                    ((IDisposable)list[i]).Dispose();
                }
            }
            list.Clear();
        }

        /// <summary>
        /// Only values are disposed; keys are not.
        /// </summary>
        public static void DisposeValuesAndClear<TKey, TVal>(this IDictionary<TKey, TVal> dictionary)
        {
            foreach (KeyValuePair<TKey, TVal> pair in dictionary)
            {
                if (pair.Value is IDisposable)
                {
                    ((IDisposable)pair.Value).Dispose();
                }
            }
            dictionary.Clear();
        }

        public static void AddFromList<T, U>(this ICollection<T> list, IList<U> sourceList) where U : T
        {
            // The self check matters: adding a list to itself grows Count on each Add, so the
            // index loop would never end.
            if (list != null && sourceList != null && !ReferenceEquals(sourceList, list))
            {
                for (int i = 0; i < sourceList.Count; i++)
                {
                    list.Add(sourceList[i]);
                }
            }
        }

        public static void AddFromDictionary<TKey, TVal>(this Dictionary<TKey, TVal> dest, Dictionary<TKey, TVal> source)
        {
            if (dest != null && source != null)
            {
                // Keys are copied into a pooled list, which is disposed after the loop. Existing
                // keys in dest are overwritten with source's values.
                using (var keyList = source.GetKeys())
                {
                    for (int i = 0; i < keyList.Count; i++)
                    {
                        dest[keyList[i]] = source[keyList[i]];
                    }
                }
            }
        }

        public static int CountList<T>(this IList<T> list, Func<T, bool> predicate)
        {
            int count = 0;
            if (list != null && predicate != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    if (predicate(list[i]))
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        public static T LastInListOrDefault<T>(this IList<T> list)
        {
            if (list == null || list.Count == 0)
            {
                return default(T);
            }
            return list[list.Count - 1];
        }

        /// <summary>
        /// Every element of first is appended, including its own duplicates, then only those
        /// elements of second not seen before. For example, first [1,1,2] and second [2,3,3] append
        /// [1,1,2,3].
        /// </summary>
        public static IList<T> AppendDistinct<T>(IList<T> first, IList<T> second, IList<T> targetList)
        {
            using (var hashSet = PooledHashSet<T>.Get())
            {
                for (int i = 0; i < first.Count; i++)
                {
                    hashSet.Add(first[i]);
                    targetList.Add(first[i]);
                }

                for (int i = 0; i < second.Count; i++)
                {
                    if (hashSet.Add(second[i]))
                    {
                        targetList.Add(second[i]);
                    }
                }
            }

            return targetList;
        }

        /// <summary>
        /// The capacity covers the worst case of no overlap. The cast is exact because
        /// AppendDistinct returns the list it was given.
        /// </summary>
        public static PooledList<T> GetDistinct<T>(IList<T> first, IList<T> second)
        {
            return AppendDistinct(first, second, PooledList<T>.Get(first.Count + second.Count)) as PooledList<T>;
        }

        /// <summary>
        /// Removes later duplicates in place, keeping first occurrences in order. It scans until
        /// the first repeat, then compacts unseen items forward with k as the write index and trims
        /// the tail. For [a,b,a,c,b,d], i stops at 2, c and d are copied to slots 2 and 3, and
        /// slots 5 and 4 are removed, giving [a,b,c,d].
        /// </summary>
        public static IList<T> RemoveDuplicates<T>(this IList<T> list)
        {
            if (list != null && list.Count > 1)
            {
                using (var hashSet = PooledHashSet<T>.Get())
                {
                    for (int i = 0; i < list.Count; ++i)  
                    {
                        if (!hashSet.Add(list[i]))
                        {
                            int k = i;
                            ++i;
                            for (; i < list.Count; ++i)
                            {
                                if (hashSet.Add(list[i]))
                                {
                                    list[k] = list[i];
                                    ++k;
                                }
                            }
                            // Removing from the end avoids shifting elements that are about to be
                            // removed anyway.
                            while (i > k)
                            {
                                --i;
                                list.RemoveAt(i);
                            }
                            break;
                        }
                    }
                }
            }            
            return list;
        }

        public static int SumList<T>(this IList<T> list, Func<T, int> selector)
        {
            int sum = 0;
            if (list != null && selector != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    sum += selector(list[i]);
                }
            }
            return sum;
        }

        public static float SumList<T>(this IList<T> list, Func<T, float> selector)
        {
            float sum = 0;
            if (list != null && selector != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    sum += selector(list[i]);
                }
            }
            return sum;
        }

        /// <summary>
        /// With no keyList, the dictionary's Count is read for the pooled list's capacity, so the
        /// dictionary must then be non-null. With a supplied keyList, a null dictionary leaves it
        /// unchanged. AppendValues follows the same rule.
        /// </summary>
        public static IList<TKey> AppendKeys<TKey, TVal>(this Dictionary<TKey, TVal> dictionary, IList<TKey> keyList = null)
        {
            if (keyList == null)
            {
                keyList = PooledList<TKey>.Get(dictionary.Count);
            }
            if (dictionary != null)
            {
                foreach (KeyValuePair<TKey, TVal> pair in dictionary)
                {
                    keyList.Add(pair.Key);
                }
            }
            return keyList;
        }

        /// <summary>
        /// Returns a new PooledList owned by the caller, as AddFromDictionary shows by disposing it
        /// with using.
        /// </summary>
        public static PooledList<TKey> GetKeys<TKey, TVal>(this Dictionary<TKey, TVal> dictionary)
        {
            return AppendKeys(dictionary, null) as PooledList<TKey>;
        }

        public static IList<TVal> AppendValues<TKey, TVal>(this Dictionary<TKey, TVal> dictionary, IList<TVal> valueList = null)
        {
            if (valueList == null)
            {
                valueList = PooledList<TVal>.Get(dictionary.Count);
            }
            if (dictionary != null)
            {
                foreach (KeyValuePair<TKey, TVal> pair in dictionary)
                {
                    valueList.Add(pair.Value);
                }
            }
            return valueList;
        }

        public static PooledList<TVal> GetValues<TKey, TVal>(this Dictionary<TKey, TVal> dictionary)
        {
            return AppendValues(dictionary, null) as PooledList<TVal>;
        }

        /// <summary>
        /// Filled once per enum type: names are keyed by each value's GetHashCode, and values by
        /// their ToString names. Length counts every value that GetValues returns.
        /// </summary>
        static class EnumCache<T> where T : struct, IConvertible
        {
            public static Dictionary<int, string> EnumToString;
            public static Dictionary<string, T> StringToEnum;
            public static int Length;

            static EnumCache()
            {
                EnumToString = new Dictionary<int, string>();
                StringToEnum = new Dictionary<string, T>();
                var values = Enum.GetValues(typeof(T));
                foreach (T val in values)
                {
                    EnumToString[val.GetHashCode()] = val.ToString();
                    StringToEnum[val.ToString()] = (T)Enum.Parse(typeof(T), val.ToString());
                }
                Length = values.Length;
            }
        }

        public static string EnumToString<T>(this T value) where T : struct, IConvertible
        {
            return EnumCache<T>.EnumToString[value.GetHashCode()];
        }

        /// <summary>
        /// Lookup is by exact name with the dictionary's default, case-sensitive comparer, and an
        /// unknown name throws KeyNotFoundException.
        /// </summary>
        public static T StringToEnum<T>(this string value) where T : struct, IConvertible
        {
            return EnumCache<T>.StringToEnum[value];
        }

        public static int EnumLength<T>() where T : struct, IConvertible
        {
            return EnumCache<T>.Length;
        }

        /// <summary>
        /// Removes every element equal to any element of otherList. Equals is called on this list's
        /// element, so those elements must be non-null. Scanning backwards keeps RemoveAt from
        /// shifting items not yet visited.
        /// </summary>
        public static IList<T> RemovePresentIn<T>(this IList<T> list, IList<T> otherList)
        {
            if (list != null && otherList != null && otherList.Count > 0)
            {
                // Go through this list in reverse order without using IEnumerator to avoid memory allocations
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    // Go through the other list in reverse order
                    for (int j = otherList.Count - 1; j >= 0; j--)
                    {
                        if (list[i].Equals(otherList[j]))
                        {
                            list.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Appends the elements of list that have no Equals match in otherList, keeping duplicates:
        /// [1,2,3,2] against [2] appends [1,3]. A null list returns resultList or a new empty
        /// pooled list, and a null or empty otherList copies list whole.
        /// </summary>
        public static IList<T> AppendNotPresentIn<T>(this IList<T> list, IList<T> otherList, IList<T> resultList = null)
        {
            if (list == null)
            {
                if (resultList != null)
                {
                    return resultList;
                }
                IList<T> emptyList = PooledList<T>.Get(0);
                return emptyList;
            }

            if (resultList == null)
            {
                resultList = PooledList<T>.Get(list.Count);
            }

            if (otherList == null || otherList.Count == 0)
            {
                resultList.AddFromList(list);
            }
            else
            {
                for (int i = 0; i < list.Count; i++)
                {
                    bool notPresentInOtherList = true;
                    for (int j = 0; j < otherList.Count; j++)
                    {
                        if (list[i].Equals(otherList[j]))
                        {
                            notPresentInOtherList = false;
                            break;
                        }
                    }
                    if (notPresentInOtherList) {
                        resultList.Add(list[i]);
                    }
                }
            }

            return resultList;
        }

        public static PooledList<T> GetNotPresentIn<T>(this IList<T> list, IList<T> otherList)
        {
            return AppendNotPresentIn(list, otherList, null) as PooledList<T>;
        }

        /// <summary>
        /// Swaps pairs from both ends for Count / 2 steps. With 5 items it swaps 0 with 4 and 1
        /// with 3, and the middle item stays in place.
        /// </summary>
        public static void ReverseList<T>(this IList<T> list)
        {
            int n = list.Count / 2, last = list.Count - 1;
            for (int i = 0; i < n; i++)
            {
                int revI = last - i;
                T tmp = list[i];
                list[i] = list[revI];
                list[revI] = tmp;
            }
        }
        #endregion
    }
}
