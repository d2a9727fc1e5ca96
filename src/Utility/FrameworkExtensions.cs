using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

using log4net;

namespace Telmetra.StarDynasties.Engine.Utility
{
    /// <summary>
    /// General-purpose extension methods and helpers for collections,
    /// strings, enums, hex parsing, random numbers and files.
    /// </summary>
    public static class FrameworkExtensions
    {
        #region Parsers
        static readonly ILog Log = LogManager.GetLogger(typeof(FrameworkExtensions));

        /// <summary>
        /// Try to parse a string in to an enum value.
        /// </summary>
        /// <typeparam name="T">The enum type to try to create.</typeparam>
        /// <param name="value">The string represention of the enum.</param>
        /// <param name="enumType">The enum (return).</param>
        /// <returns>True if the conversion succeeds, false otherwise.</returns>
        public static bool TryParse<T>(string value, out T enumType) where T : struct, IConvertible
        {
            // Lookup is exact and case-sensitive against the names from Enum.GetValues, so "red"
            // will not match a member named Red, and numeric strings are never accepted. A null
            // value throws ArgumentNullException from the dictionary.
            return StringToEnum<T>.Map.TryGetValue(value, out enumType);
        }

        
        /// <summary>
        /// A lookup table that maps ASCII character codes to hexadecimal digit
        /// values.  Characters that are not hex digits map to -1.
        /// </summary>
        static int[] HexDigitLookupTable = new int[128];

        /// <summary>
        /// Runs once before any static member is used, so the hex table is fully built before
        /// FromHex can read it.
        /// </summary>
        static FrameworkExtensions()
        {
            // Start every slot at -1 so only the 22 hex characters written below decode to a
            // digit.
            for (var i = 0; i < HexDigitLookupTable.Length; ++i)
                HexDigitLookupTable[i] = -1;
            for (var c = '0'; c <= '9'; ++c)
                HexDigitLookupTable[c] = c - '0';
            for (var c = 'A'; c <= 'F'; ++c)
            {
                HexDigitLookupTable[c] = c - 'A' + 10;
                // Adding ('a' - 'A'), which is 32, maps each upper-case letter to its lower-case
                // twin, so 'C' (67) and 'c' (99) both hold 12.
                HexDigitLookupTable[c + ('a' - 'A')] = c - 'A' + 10;
            }
        }
        #endregion

        #region Swap
        /// <summary>
        /// Swaps the values of two objects of a given type.
        /// </summary>
        /// <typeparam name="T">The type of the objects to swap.</typeparam>
        /// <param name="x">The first object to swap.</param>
        /// <param name="y">The second object to swap.</param>
        /// <remarks>After executing this method, the value of <b>x</b> is assigned to <b>y</b>
        /// and the value of <b>y</b> is assigned to <b>x</b>.</remarks>
        public static void Swap<T>(ref T x, ref T y)
        {
            T tmp = x;
            x = y;
            y = tmp;
        }
        #endregion
        #region Inverse Sorting
        /// <summary>
        /// Sorts the elements in the List&lt;T&gt; in descending order using the default comparer.
        /// </summary>
        /// <param name="list">The list to sort in reverse</param>
        public static void SortInverse<T>(this List<T> list) where T : IComparable<T>
        {
            // Negating CompareTo reverses the order. A comparer that returns int.MinValue would
            // stay negative after the multiply, because the negation overflows.
            list.Sort((t1, t2) => t1.CompareTo(t2)*-1);
        }
        #endregion
        #region Debugging

        /// <summary>
        /// Generate a multiline string representation of this list.
        /// </summary>
        /// <typeparam name="T">The type of the list.</typeparam>
        /// <param name="list">The list.</param>
        /// <returns>Returns a human-readable representation of this list.</returns>
        public static string ToLongString<T>(this List<T> list)
        {
            // A null list gives an empty string rather than throwing.
            if (list == null) return string.Empty;
            // The list's own ToString only gives the type name, which serves as a header line
            // above the items.
            var sb = new StringBuilder(list.ToString());
            if (list.Count > 0) sb.AppendLine();
            for (var i = 0; i < list.Count; ++i)
            {
                sb.Append(" - ");
                // A null element throws NullReferenceException here.
                sb.AppendLine(list[i].ToString());
            }
            return sb.ToString();
        }
        #endregion Debugging
        #region HEX To INT
        /// <summary>Convert a string of hexadecimal digits in to an integer value.</summary>
        /// <param name="hex">The string of hexadecimal digits.</param>
        /// <returns>The integer value.</returns>
        public static int FromHexSilent(string hex)
        {
            try
            {
                // Convert.ToInt32 with base 16 accepts an optional "0x" prefix. Eight digits with
                // the top bit set come back negative, so "FFFFFFFF" gives -1.
                return Convert.ToInt32(hex, 16);
            }
            catch { return 0; }
        }

        /// <summary>
        /// Convert a single hexadecimal digit in to an integer value.
        /// </summary>
        /// <param name="hexDigit">The hex digit.</param>
        /// <returns>The integer value for the hex digit.</returns>
        public static int FromHex(this char hexDigit)
        {
            try
            {
                // Characters at 128 or above fall outside the table and throw
                // IndexOutOfRangeException, which the catch turns into -1, the same result as a
                // non-hex ASCII character.
                return HexDigitLookupTable[hexDigit];
            }
            catch { return -1; }
        }
        #endregion HEX to INT

        #region RandomExtensions



        /// <summary>
        /// Get a random floating point value between 0 and 1.
        /// </summary>
        /// <param name="random">The RNG object to use.</param>
        /// <returns>A random floating point value between 0 and 1.</returns>
        public static float NextFloat(this Random random)
        {
            // NextDouble lies in [0, 1). Rounding to float can still produce exactly 1.0f for
            // values very close to 1.
            return (float)random.NextDouble();
        }
        #endregion RandomExtensions
        #region Type System
        #region Nullable Enum
        /// <summary>
        /// Tell if a nullable type is an enum type or not.
        /// </summary>
        /// <param name="t">The type (as System.Type).</param>
        /// <returns><b>True</b> if the nullable type is an enum type, <b>false</b>
        /// otherwise.</returns>
        public static bool IsNullableEnum(this System.Type t)
        {
            // Only a Nullable<T> has an underlying type. A plain enum type returns null here, so
            // it gives false.
            Type u = Nullable.GetUnderlyingType(t);
            return u != null && u.IsEnum;
        }

        #endregion Nullable Enum

        #region Enum Extensions
        /// <summary>
        /// A cached dictionary that maps a string to an enum value.  It is built
        /// on demand for each enum type, because we don't know until runtime
        /// which enum types we will be parsing.
        /// </summary>
        private static class StringToEnum<T> where T : struct, IConvertible
        {
            public static Dictionary<string, T> Map;

            /// <summary>
            /// Built once per closed generic type on first use, so each enum type pays the
            /// Enum.GetValues cost only once.
            /// </summary>
            static StringToEnum()
            {
                Map = new Dictionary<string, T>();
                foreach (var val in Enum.GetValues(typeof(T)))
                {
                    // Enum members that share a value each get their own name key, and every one
                    // maps to that same value.
                    Map[val.ToString()] = (T)val;
                }
            }
        }
        #endregion Enum Extensions
        #endregion Type System

        #region KeyValuePair From Key-Value
        /// <summary>
        /// Adds an element to the end of the List&lt;KeyValuePair&lt;TKey,TValue&gt;&gt;
        /// </summary>
        /// <typeparam name="TKey">The type of key which will be added to list</typeparam>
        /// <typeparam name="TValue">The type of value which will be added to the list</typeparam>
        /// <param name="target">The List&lt;KeyValuePair&lt;TKey,TValue&gt;&gt; we want to add to.</param>
        /// <param name="key">Key of the KeyValuePair&lt;TKey, TValue&gt; which will be created.</param>
        /// <param name="value">Value of the KeyValuePair&lt;TKey, TValue&gt; which will be created.</param>
        public static void Add<TKey, TValue>(this List<KeyValuePair<TKey, TValue>> target, TKey key, TValue value)
        {
            target.Add(new KeyValuePair<TKey, TValue>(key, value));
        }

        #endregion KeyValuePair From Key-Value

        #region Subtyping
        /// <summary>
        /// Determine if one class is a super class of the other.
        /// </summary>
        /// <remarks>Returns true if the descendant is a subclass (descendant or equal)
        /// of the base.</remarks>
        /// <param name="potentialBase">The potential base class.</param>
        /// <param name="potentialDescendant">The potential descendant class.</param>
        /// <returns>True if the descendant is a subclass (descendant or equal)
        /// of the base.</returns>
        public static bool IsSameOrSubclass(System.Type potentialBase,
            System.Type potentialDescendant)
        {
            // IsSubclassOf ignores interfaces, so an interface base always gives false unless the
            // two types are equal.
            return potentialDescendant.IsSubclassOf(potentialBase)
                   || potentialDescendant == potentialBase;
        }
        #endregion Subtyping

        #region IEnumerable Misc.
        /// <summary>
        /// Convert a single item into an iterator that produces just that item.
        /// </summary>
        /// <typeparam name="T">The type of the item.</typeparam>
        /// <param name="item">The single item.</param>
        /// <returns>An enumerable that yields the single item.</returns>
        public static IEnumerable<T> Yield<T>(this T item)
        {
            yield return item;
        }

        /// <summary>
        /// Determine if the sequence has more than one element.
        /// </summary>
        /// <typeparam name="T">The element type.</typeparam>
        /// <param name="sequence">The sequence.</param>
        /// <returns>True if the sequence has more than one element, false otherwise.</returns>
        public static bool HasMoreThanOneElement<T>(this IEnumerable<T> sequence)
        {
            // Skip plus Any stops after at most two elements, so infinite sequences are fine.
            return sequence.Skip(1).Any();
        }

        /// <summary>
        /// Determine if the sequence has only one element.
        /// </summary>
        /// <typeparam name="T">The element type..</typeparam>
        /// <param name="sequence">The sequence.</param>
        /// <returns>True if the sequence has one element, false otherwise.</returns>
        public static bool HasOnlyOneElement<T>(this IEnumerable<T> sequence)
        {
            // The sequence is enumerated twice, so a one-shot or lazily recomputed source may be
            // read inconsistently.
            return (sequence.Any() && !sequence.Skip(1).Any());
        }
        #endregion

        #region Debug Breaklines

        /// <summary>
        /// Invokes the debugger if one is present.  Does nothing otherwise.
        /// </summary>
        public static void DebugBreak()
        {
            if (Debugger.IsAttached)
                Debugger.Break();
        }
        #endregion debug breaks

        #region List Operations
        /// <summary>
        /// Shuffle a list in place using a seeded RNG.
        /// </summary>
        /// <typeparam name="T">The list element type.</typeparam>
        /// <param name="list">The list to shuffle.</param>
        /// <param name="rng">The seeded RNG to use.</param>
        public static void Shuffle<T>(this IList<T> list, Random rng)
        {
            // The loop picks r from i onward on every pass, following the Fisher-Yates bounds, so
            // the permutations are equally likely.
            if (list.Count > 1)
            {
                for (var i = 0; i < list.Count; ++i)
                {
                    var r = rng.Next(i, list.Count);
                    var swap = list[r];
                    list[r] = list[i];
                    list[i] = swap;
                }
            }
        }
        #endregion List Operations

        #region Dictionary operations

        /// <summary>
        /// Does the same thing as dictionary.Add, but returns the dictionary.
        /// Used to avoid statements like     Dictionary&lt;int, string&gt; dict = new Dictionary&lt;int, string&gt;(); dict.Add(5, "hello"); dict.Add(7, "goodbye");     with a single statement like     Dictionary&lt;int, string&gt; dict = (...).ChainAdd(5, "hello").ChainAdd(7, "goodbye");    .
        /// </summary>
        /// <typeparam name="T">Defined by dictionary</typeparam>
        /// <typeparam name="U">Defined by dictionary</typeparam>
        /// <param name="dictionary">The dictionary to add to</param>
        /// <param name="key">The key to add with</param>
        /// <param name="value">The value to add with.</param>
        /// <returns>The modified dictionary.</returns>
        public static Dictionary<T, U> ChainAdd<T, U>(this Dictionary<T, U> dictionary, T key, U value)
        {
            // A null dictionary is passed through unchanged, so a chain on null stays null instead
            // of throwing. The indexer means a repeated key overwrites its value.
            if (dictionary != null)
                dictionary[key] = value;
            return dictionary;
        }

        #endregion Dictionary

        #region List Concatenation of Items
        /// <summary>
        /// Allows adding a range to a list without having to break the chain.
        /// </summary>
        /// <example>
        /// Normally, we'd have to do this:
        /// 
        /// Animal tiger = new Tiger().WithHitpoints(128);
        /// List&lt;Animal&gt; list = (tiger.Yield().ToList());
        /// list.AddRange(new Mouse().WithHitpoints(1).Yield()));
        /// list.AddRange(new Dog().WithHitpoints(8).Yield()));
        /// </example>
        /// <example>
        /// Using this extension method, we can have this:
        /// 
        /// Animal tiger = new Tiger().WithHitpoints(128);
        /// List&lt;Animal&gt; list = (tiger.Yield().ToList())
        ///     .ChainAdd(new Mouse().WithHitpoints(1));
        ///     .ChainAdd(new Dog()).WithHitpoints(8));
        /// </example>
        /// <typeparam name="T">The element type.</typeparam>
        /// <param name="list">The list to revise.</param>
        /// <param name="otherList">The list to add.</param>
        /// <returns>The modified list.</returns>
        public static List<T> ChainAddRange<T>(this List<T> list, IEnumerable<T> otherList)
        {
            if (list != null)
                list.AddRange(otherList);
            return list;
        }
        #endregion enumerable concatenation


        /// <summary>
        /// Determine if the string is null or the empty string.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <returns>True if the string is null or empty, false otherwise.</returns>
        public static bool IsNullOrEmpty(this string s)
        {
            // Whitespace counts as non-empty.
            return s == null || s == string.Empty;
        }



        /// <summary>
        /// Determine if an enumerable is null or empty - has no elements.
        /// </summary>
        /// <typeparam name="T">The enumerable type parameter.</typeparam>
        /// <param name="enumerable">The ienumerable instance.</param>
        /// <returns>True if the enumerable is null or empty, false otherwise.</returns>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable)
        {
            // Any() starts an enumeration, which may consume a one-shot sequence.
            return enumerable == null || !enumerable.Any();
        }


        /// <summary>
        /// Add an object to a list if the object is non-null.
        /// The object must also be a reference type, but this condition is not
        /// enforced.  Value types will always pass this test since they are never
        /// null.
        /// </summary>
        /// <typeparam name="T">The objet type.</typeparam>
        /// <param name="list">The list to add to.</param>
        /// <param name="obj">The individual object.</param>
        public static void AddIfNotNull<T>(this List<T> list, T obj)
        {
            if (obj != null) list.Add(obj);
        }

        /// <summary>
        /// Calculate the product of an enumerable.
        /// </summary>
        /// <typeparam name="T">The element type.</typeparam>
        /// <param name="enumerable">The enumerable.</param>
        /// <param name="predicate">The predicate that maps a type to a float.</param>
        /// <returns>The product of all the elements in the enumerable.</returns>
        public static float Product<T>(this IEnumerable<T> enumerable, Func<T, float> predicate)
        {
            // An empty sequence gives 1, the neutral product.
            var product = 1.0f;
            foreach (var item in enumerable)
                product *= predicate(item);
            return product;
        }

        /// <summary>
        /// Select the object that maximizes a given object property.
        /// </summary>
        /// <typeparam name="T">The type of the objects to search through.</typeparam>
        /// <typeparam name="U">An IComparable type that is the result of the predicate.
        /// </typeparam>
        /// <param name="source">The source enumerable to look through.</param>
        /// <param name="selector">The predicate to use to map from an enumerable
        /// element to IComparable property that will be optimized.</param>
        /// <returns>The element that has the maximum property value according to the predicate.</returns>
        public static T MaxObject<T, U>(this IEnumerable<T> source, Func<T, U> selector)
            where U : IComparable<U>
        {
            if (source == null)
                throw new ArgumentNullException("source");
            bool first = true;
            T maxObj = default(T);
            U maxKey = default(U);
            foreach (var item in source)
            {
                if (first)
                {
                    maxObj = item;
                    maxKey = selector(maxObj);
                    first = false;
                }
                else
                {
                    U currentKey = selector(item);
                    // Only strictly greater keys replace the current best, so ties keep the
                    // earliest element.
                    if (currentKey.CompareTo(maxKey) > 0)
                    {
                        maxKey = currentKey;
                        maxObj = item;
                    }
                }
            }
            // An empty source returns default(T), which cannot be told apart from a real default
            // element.
            if (first)
                return default(T);
            return maxObj;
        }

        /// <summary>
        /// Selects the object in a list that maximizes a given property.
        /// </summary>
        /// <typeparam name="T">The type of object in the list to search through.</typeparam>
        /// <typeparam name="U">The property to maximize.</typeparam>
        /// <param name="source">The list to search through.</param>
        /// <param name="selector">The predicate that tells us how to maximize.</param>
        /// <returns>The element that maximizes the predicate.</returns>
        public static T MaxObject<T, U>(this IList<T> source, Func<T, U> selector)
            where U : IComparable<U>
        {
            if (source == null || source.Count == 0)
                return default(T);
            // Skips the selector entirely when there is only one element.
            if (source.Count == 1) return source[0];
            T maxObj = source[0];
            U maxKey = selector(source[0]);

            // Starting at 0 calls the selector twice on element 0. Since its key equals maxKey it
            // never replaces anything.
            for (int i = 0; i < source.Count; i++)
            {
                T item = source[i];
                U currentKey = selector(item);
                if (currentKey.CompareTo(maxKey) > 0)
                {
                    maxObj = item;
                    maxKey = currentKey;
                }
            }

            return maxObj;
        }


        /// <summary>
        /// Selects the object in an enumerable of objects that will minimize a given objective function.
        /// </summary>
        /// <typeparam name="T">The type of the objects in the enumerable.</typeparam>
        /// <typeparam name="U">A comparable to use for minimization.</typeparam>
        /// <param name="source">The source enumerable to search through.</param>
        /// <param name="selector">The predicate that will evaluate the objects.</param>
        /// <returns>The object that minimizes the selector predicate.</returns>
        public static T MinObject<T, U>(this IEnumerable<T> source, Func<T, U> selector)
            where U : IComparable<U>
        {
            if (source == null)
                throw new ArgumentNullException("source");
            bool first = true;
            T minObj = default(T);
            U minKey = default(U);
            foreach (var item in source)
            {
                if (first)
                {
                    minObj = item;
                    minKey = selector(minObj);
                    first = false;
                }
                else
                {
                    U currentKey = selector(item);
                    // Only strictly smaller keys replace the current best, so the first minimum
                    // wins.
                    if (currentKey.CompareTo(minKey) < 0)
                    {
                        minKey = currentKey;
                        minObj = item;
                    }
                }
            }
            if (first)
                return default(T);
            return minObj;
        }

        /// <summary>
        /// Determine the median of an enumerable of floating point values.
        /// </summary>
        /// <param name="source">The enumerable source.</param>
        /// <returns>The median of the enumerable.</returns>
        public static float Median(this IEnumerable<float> source)
        {
            // ToList copies the values, so sorting inside the list overload leaves the source
            // untouched.
            return Median(source.ToList());
        }

        /// <summary>
        /// Determine the median of a floating point list.  The list is sorted in place.
        /// </summary>
        /// <param name="sourceList">A list of floats.</param>
        /// <returns>The median of the list.</returns>
        public static float Median(this List<float> sourceList)
        {
            // Sorting reorders the caller's list. An empty list reaches the even branch with i = 0
            // and throws on index -1.
            sourceList.Sort();
            if (sourceList.Count % 2 == 1)
                return sourceList[sourceList.Count/2];
            var i = sourceList.Count/2;
            // For an even count the median is the mean of the two middle values: with [1, 2, 4,
            // 8], i = 2 gives (2 + 4) / 2 = 3.
            return (sourceList[i - 1] + sourceList[i])/2.0f;
        }

        /// <summary>
        /// Determine the median of an enumerable based on a predicate transformation.
        /// </summary>
        /// <typeparam name="T">The type of the enumerable elements.</typeparam>
        /// <param name="source">The enumerable.</param>
        /// <param name="mapValue">A predicate that maps the value in the enumerable to a value that has a median.</param>
        /// <returns>The median as a floating point value.</returns>
        public static float Median<T>(this IEnumerable<T> source, Func<T, float> mapValue)
        {
            return Median(source.Select(mapValue));
        }

        #region Max, Min, Argmax, and Argmin

        /// <summary>
        /// Select the element of the iterator that acts as a Maximum (for
        /// some definition of Maximum) using the comparer provided. If the
        /// comparer produces a 0 value (i.e. this object is equal to the
        /// one at the current maximum) then the enumerable one is returned.
        /// This means the <em>first</em> maximum element is returned.
        /// </summary>
        /// <typeparam name="T">The enumerable type.</typeparam>
        /// <typeparam name="U">The comparer type.</typeparam>
        /// <param name="source">The enumerable to work on.</param>
        /// <param name="comparer">The comparer to use to test against.</param>
        /// <returns>The first maximum element.</returns>
        public static T MaxOrDefault<T, U>(this IEnumerable<T> source, U comparer)
            where U : IComparer<T>
        {
            if (source == null)
                throw new ArgumentNullException("source");
            bool first = true;
            T maxs = default(T);
            foreach (var item in source)
            {
                if (first)
                {
                    maxs = item;
                    first = false;
                }
                else
                {
                    // Replacement happens only when the current maximum compares strictly less, so
                    // equal items keep the first one. An empty source returns default(T) and does
                    // not throw.
                    if (comparer.Compare(maxs, item) < 0)
                    {
                        maxs = item;
                    }
                }
            }
            return maxs;
        }

        /// <summary>
        /// Select the element of the iterator that acts as a Maximum using
        /// the default comparer. If the comparer produces a 0 value (i.e.
        /// this object is equal to the one at the current maximum) then the
        /// current maximum is kept.
        /// This means the <em>first</em> maximum element is returned.
        /// </summary>
        /// <typeparam name="T">The enumerable type.</typeparam>
        /// <param name="source">The enumerable to work on.</param>
        /// <returns>The first maximum element.</returns>
        public static T MaxOrDefault<T>(this IEnumerable<T> source)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            bool first = true;
            T maxs = default(T);
            foreach (var item in source)
            {
                if (first)
                {
                    maxs = item;
                    first = false;
                }
                else
                {
                    // Comparer<T>.Default throws at compare time if T is not comparable. With a
                    // single element it is never called.
                    if (Comparer<T>.Default.Compare(maxs, item) < 0)
                    {
                        maxs = item;
                    }
                }
            }
            return maxs;
        }


        /// <summary>
        /// Turn a string of the form "string" into a string of the
        /// form "String".   If the input string is null
        /// or empty, the output is an empty string.
        /// </summary>
        /// <param name="s">The input string.</param>
        /// <returns>The output string.</returns>
        public static string UpperFirst(this string s)
        {
            if (string.IsNullOrEmpty(s))
                return string.Empty;
            // char.ToUpper uses the current culture, so results can differ between machines.
            return char.ToUpper(s[0]) + s.Substring(1);
        }


        /// <summary>
        /// Turn a string of the form "String" into a string of the
        /// form "string".   If the input string is null
        /// or empty, the output is an empty string.
        /// </summary>
        /// <param name="s">The input string.</param>
        /// <returns>The output string.</returns>
        public static string LowerFirst(this string s)
        {
            if (string.IsNullOrEmpty(s))
                return string.Empty;
            return char.ToLower(s[0]) + s.Substring(1);
        }


        /// <summary>
        /// This function will insert a value in to a dictionary if
        /// the specified key is already present. If the key is not
        /// present, then it will do nothing and return false to the
        /// caller.
        /// </summary>
        /// <typeparam name="K">The key type of the dictionary.</typeparam>
        /// <typeparam name="V">The value type of the dictionary.</typeparam>
        /// <param name="dictionary">The dictionary to revise.</param>
        /// <param name="key">The key to check or insert.</param>
        /// <param name="value">The value to insert.</param>
        /// <returns>True if the key was already present and the insert
        /// has taken place, false otherwise.</returns>
        public static bool TryPutValue<K, V>(this Dictionary<K, V> dictionary,
                                             K key, V value)
        {
            // Deliberately the opposite of TryAdd: a missing key is left absent and nothing is
            // added.
            if (dictionary.ContainsKey(key))
            {
                dictionary[key] = value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copy a stream from input to output, in blocks.
        /// </summary>
        /// <param name="input">The input stream.</param>
        /// <param name="output">The output stream.</param>
        public static void CopyTo(this Stream input, Stream output)
        {
            // An 8192-byte buffer bounds memory use regardless of stream length. Reading stops
            // only when Read returns 0.
            var buf = new byte[8192];
            int bytesRead;
            while ((bytesRead = input.Read(buf, 0, buf.Length)) > 0)
                output.Write(buf, 0, bytesRead);
        }

        /// <summary>
        /// Retreive the unzipped size of the GZipped file.
        /// </summary>
        /// <param name="fi">The file path.</param>
        /// <returns>The file size or -1 if an exception occurs.</returns>
        /// <seealso cref="http://stackoverflow.com/questions/367761/how-to-determine-uncompressed-size-of-a-gzip-stream"/>
        public static int GetGzOriginalFileSize(string fi)
        {
            return GetGzOriginalFileSize(new FileInfo(fi));
        }


        /// <summary>
        /// Retreive the unzipped size of the GZipped file.
        /// </summary>
        /// <param name="fi">The file.</param>
        /// <returns>The file size or -1 if an exception occurs.</returns>
        /// <seealso cref="http://stackoverflow.com/questions/367761/how-to-determine-uncompressed-size-of-a-gzip-stream"/>
        static int GetGzOriginalFileSize(FileInfo fi)
        {
            try
            {
                using (var fs = fi.OpenRead())
                {
                    try
                    {
                        var buf = new byte[3];
                        // The first three bytes must be the gzip magic number 1F 8B followed by
                        // compression method 8.
                        fs.Read(buf, 0, 3);
                        if (buf[0] == 0x1f && buf[1] == 0x8b && buf[2] == 8)
                        {
                            var buf4 = new byte[4];
                            // The gzip trailer ends with ISIZE, a 4-byte little-endian size of the
                            // uncompressed data modulo 2^32. Sizes of 2 GiB or more therefore read
                            // as negative, and multi-member files report only the last member.
                            fs.Seek(-4, SeekOrigin.End);
                            fs.Read(buf4, 0, 4);
                            // BitConverter follows machine byte order, so this matches the
                            // little-endian ISIZE field only on little-endian hosts.
                            return BitConverter.ToInt32(buf4, 0);
                        }
                        return -1; // Not a gzip'ed file
                    }
                    finally
                    {
                        // Redundant with the using block, but it does no harm because closing
                        // twice is allowed.
                        fs.Close();
                    }
                }
            }
            catch (Exception)
            {
                // Any I/O failure, including a missing file or one shorter than 4 bytes, collapses
                // to -1.
                return -1;
            }
        }



        /// <summary>
        /// Return the list of (original value,order value) pairs for sorting.
        /// </summary>
        /// <typeparam name="T">Type of list of values to sort.</typeparam>
        /// <typeparam name="U">The type of the sorting definition (must be comparable).</typeparam>
        /// <param name="valueList">The list of values to sort.</param>
        /// <param name="orderList">The list of objects used as the sort order.</param>
        /// <returns>A list of (value, order) pairs sorted by order.</returns>
        public static List<Tuple<T, U>> GetSortedBy<T, U>(this IList<T> valueList, IList<U> orderList)
            where U : IComparable
        {
            // The two lists are paired by index, so their lengths must match. The plain Exception
            // carries no message.
            if (valueList == null || orderList == null || valueList.Count != orderList.Count)
                throw new Exception();

            var aggList = new List<Tuple<T, U>>();

            for (var i = 0; i < valueList.Count; ++i)
            {
                aggList.Add(new Tuple<T, U>(valueList[i], orderList[i]));
            }
            // List.Sort is not stable, so values with equal order keys may come out in any
            // relative order.
            aggList.Sort((a, b) => a.Item2.CompareTo(b.Item2));
            return aggList;
        }

        /// <summary>
        /// Return the list of (original value,order value) pairs for sorting.
        /// </summary>
        /// <typeparam name="T">Type of list of values to sort.</typeparam>
        /// <typeparam name="U">The type of the sorting definition (must be comparable).</typeparam>
        /// <param name="valueList">The list of values to sort.</param>
        /// <param name="orderList">The list of objects used as the sort order.</param>
        /// <returns>A list of (value, order) pairs sorted by descending order.</returns>
        public static List<Tuple<T, U>> GetSortedByDescending<T, U>(this IList<T> valueList, IList<U> orderList)
            where U : IComparable
        {
            if (valueList == null || orderList == null || valueList.Count != orderList.Count)
                throw new Exception();

            var aggList = new List<Tuple<T, U>>();

            for (var i = 0; i < valueList.Count; ++i)
            {
                aggList.Add(new Tuple<T, U>(valueList[i], orderList[i]));
            }
            // Swapping a and b gives descending order without negating the compare result.
            aggList.Sort((a, b) => b.Item2.CompareTo(a.Item2));
            return aggList;
        }


        #region List Swapping
        public static void Swap<T>(this List<T> list, int i, int j)
        {
            T temp = list[i];
            list[i] = list[j];
            list[j] = temp;
        }

        public static void MoveToFirst<T>(this List<T> list, int i)
        {
            // After the insert every index shifts up by one, so the original element now sits at i
            // + 1.
            list.Insert(0, list[i]);
            list.RemoveAt(i+1);
        }

        public static void MoveToLast<T>(this List<T> list, int i)
        {
            // Appending first means index i still points at the original when it is removed.
            list.Add(list[i]);
            list.RemoveAt(i);
        }

        #endregion

        #endregion
    }
}
