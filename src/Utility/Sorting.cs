using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Utility
{
    /// <summary>
	/// Implements several sorting algorithms.
	/// </summary>
	public static class Sorting
	{
		/// <summary>
		/// This sorts keys ascending and moves each value together with its key. Equal keys keep
		/// their order, because an item is inserted only before the first strictly greater key.
		/// Cost is O(n²). A count mismatch throws before anything is moved.
		/// </summary>
		public static void InsertionSort<TKey, TValue>(IList<TKey> keyList, IList<TValue> valueList)
		{
			if (null == keyList) {
				throw new ArgumentNullException("keyList");
			}
			if (null == valueList) {
				throw new ArgumentNullException("valueList");
			}
			if (keyList.Count != valueList.Count) {
				throw new ArgumentException("keyList and valueList must have the same number of elements");
			}
			Comparer<TKey> comparer = Comparer<TKey>.Default;

			// Walk through all the items in the List
			for (int i = 1; i < keyList.Count; i++) {
				// The key and value of item i are copied before shifting, because the shift
				// overwrites slot i.
				TKey key = keyList[i];
				// Now look backwards to find the insertion point of item i
				for (int j = 0; j < i; j++) {
					// We need to insert item i before item j
					if (comparer.Compare(keyList[i], keyList[j]) < 0) {
						TValue value = valueList[i];
						// Shift all the other items up one...
						for (int k = i; k > j; k--) {
							keyList[k] = keyList[k - 1];
							valueList[k] = valueList[k - 1];
						}
						// ..and insert item i in its place
						keyList[j] = key;
						valueList[j] = value;
						// We're done with item i, now deal with item i + 1
						break;
					}
				}
			}
		}

		#region QuickSort #1
		/// <summary>
		/// Quick sorts a valueList.
		/// </summary>
		/// <typeparam name="TValue">Type of the values to sort.</typeparam>
		/// <param name="valueList">List containing values to sort.</param>
		public static void QuickSort<TValue>(this IList<TValue> valueList)
		{
			// The private overloads read a midpoint at right = -1 for an empty list, so they must
			// not be called with a count of 0.
			if (null == valueList) {
				throw new ArgumentNullException("valueList");
			}
			if (valueList.Count > 0) {
				QuickSort<TValue>(valueList, 0, valueList.Count - 1, Comparer<TValue>.Default);
			}
		}
		/// <summary>
		/// Quick sorts a values list.
		/// </summary>
		/// <typeparam name="TValue">Type of the values to sort.</typeparam>
		/// <param name="valueList">List containing the values to sort.</param>
		/// <param name="comparer">Comparer used to sort the items.</param>
		public static void QuickSort<TValue>(this IList<TValue> valueList, IComparer<TValue> comparer)
		{
			// The comparer is not checked for null; a null comparer fails at its first Compare
			// call.
			if (null == valueList) {
				throw new ArgumentNullException("valueList");
			}
			if (valueList.Count > 0) {
				QuickSort<TValue>(valueList, 0, valueList.Count - 1, comparer);
			}
		}
		/// <summary>
		/// Quick sort a value list using a comparison delegate.
		/// </summary>
		/// <typeparam name="TValue">Type of the values to sort.</typeparam>
		/// <param name="valueList">List containing the values to sort.</param>
		/// <param name="comparison">Comparison delegate use to compare the values.</param>
		public static void QuickSort<TValue>(this IList<TValue> valueList, Comparison<TValue> comparison)
		{
			if (null == valueList) {
				throw new ArgumentNullException("valueList");
			}
			if (valueList.Count > 0) {
				QuickSort<TValue>(valueList, 0, valueList.Count - 1, comparison);
			}
		}
		/// <summary>
		/// Quick sorts the specified key and value lists.
		/// </summary>
		/// <typeparam name="TKey">Type of the key items.</typeparam>
		/// <typeparam name="TValue">Type of the value items.</typeparam>
		/// <param name="keyList">List containing the keys.</param>
		/// <param name="valueList">List containing the values.</param>
		public static void QuickSort<TKey, TValue>(this IList<TKey> keyList,
			IList<TValue> valueList)
		{
			if (null == keyList) {
				throw new ArgumentNullException("keyList");
			}
			if (null == valueList) {
				throw new ArgumentNullException("valueList");
			}
			// The lengths are checked before either list is touched, so on a mismatch both lists
			// stay unchanged.
			if (keyList.Count != valueList.Count) {
				throw new ArgumentException("keyList and valueList must have the same number of elements");
			}
			if (valueList.Count > 0) {
				QuickSort<TKey, TValue>(keyList, valueList, 0, valueList.Count - 1, Comparer<TKey>.Default);
			}
		}
		/// <summary>
		/// Quick sort the specified key and value lists using the specified comparison
		/// delegate.
		/// </summary>
		/// <typeparam name="TKey">Type of the key items.</typeparam>
		/// <typeparam name="TValue">Type of the value items.</typeparam>
		/// <param name="keyList">List containing the keys.</param>
		/// <param name="valueList">List containing the values.</param>
		/// <param name="comparison">Comparison delegate use to compare the keys.</param>
		public static void QuickSort<TKey, TValue>(this IList<TKey> keyList, IList<TValue> valueList,
			Comparison<TKey> comparison)
		{
			if (null == keyList) {
				throw new ArgumentNullException("keyList");
			}
			if (null == valueList) {
				throw new ArgumentNullException("valueList");
			}
			if (keyList.Count != valueList.Count) {
				throw new ArgumentException("keyList and valueList must have the same number of elements");
			}
			if (valueList.Count > 0) {
				QuickSort<TKey, TValue>(keyList, valueList, 0, valueList.Count - 1, comparison);
			}
		}
		#endregion
		#region QuickSort #2
		/// <summary>
		/// Quick sorts a subset of the list with the stipulation that the sort is not stable.
		/// </summary>
		/// <typeparam name="TKey">Type of the key items.</typeparam>
		/// <param name="keyList">List containing the keys.</param>
		/// <param name="left">Lower bound to sort.</param>
		/// <param name="right">Upper bound to sort.</param>
		/// <param name="comparer">Comparer used to sort the items.</param>
		private static void QuickSort<TKey>(IList<TKey> keyList, int left,
			int right, IComparer<TKey> comparer)
		{
			// This is a Hoare-style partition around a copied midpoint value, so swaps never move
			// the pivot being compared against. lo + (hi-lo)/2 avoids int overflow when adding the
			// two indices. The order of equal elements is not preserved.
			int loIndex = left;
			int hiIndex = right;
			// Find an item about the middle of the list
			TKey midValue = keyList[loIndex + ((hiIndex - loIndex) >> 1)];
			while (true) {
				// Move towards the middle but closest index on the left side
				while (loIndex < keyList.Count && comparer.Compare(keyList[loIndex], midValue) < 0) {
					loIndex++;
				}
				// Move towards the middle but closest index on the right side
				while (hiIndex >= 0 && comparer.Compare(midValue, keyList[hiIndex]) < 0) {
					hiIndex--;
				}
				// Stop once the indices have met or crossed
				if (loIndex >= hiIndex) {
					break;
				}
				// Swap the out-of-place values
				TKey temp = keyList[loIndex];
				keyList[loIndex] = keyList[hiIndex];
				keyList[hiIndex] = temp;
				// Both indices move on after a swap, so the same pair is not examined again.
				loIndex++;
				hiIndex--;
			}
			// Now sort over ranges that did not get resolved
			if (left < loIndex - 1) {
				QuickSort<TKey>(keyList, left, loIndex - 1, comparer);
			}
			if (right > hiIndex + 1) {
				QuickSort<TKey>(keyList, hiIndex + 1, right, comparer);
			}
		}
		/// <summary>
		/// Quick sorts a subset of the list with the stipulation that the sort is not stable.
		/// </summary>
		/// <typeparam name="TKey">Type of the key items.</typeparam>
		/// <param name="keyList">List containing the keys.</param>
		/// <param name="left">Lower bound to sort.</param>
		/// <param name="right">Upper bound to sort.</param>
		/// <param name="comparison">Comparison delegate used to sort the items.</param>
		private static void QuickSort<TKey>(IList<TKey> keyList, int left,
			int right, Comparison<TKey> comparison)
		{
			// Same as the IComparer overload, but it calls the delegate.
			int loIndex = left;
			int hiIndex = right;
			// Find an item about the middle of the list
			TKey midValue = keyList[loIndex + ((hiIndex - loIndex) >> 1)];
			while (true) {
				// Move towards the middle but closest index on the left side
				while (loIndex < keyList.Count && comparison(keyList[loIndex], midValue) < 0) {
					loIndex++;
				}
				// Move towards the middle but closest index on the right side
				while (hiIndex >= 0 && comparison(midValue, keyList[hiIndex]) < 0) {
					hiIndex--;
				}
				// Stop once the indices have met or crossed
				if (loIndex >= hiIndex) {
					break;
				}
				// Swap the out-of-place values
				TKey temp = keyList[loIndex];
				keyList[loIndex] = keyList[hiIndex];
				keyList[hiIndex] = temp;
				loIndex++;
				hiIndex--;
			}
			// Now sort over ranges that did not get resolved
			if (left < loIndex - 1) {
				QuickSort<TKey>(keyList, left, loIndex - 1, comparison);
			}
			if (right > hiIndex + 1) {
				QuickSort<TKey>(keyList, hiIndex + 1, right, comparison);
			}
		}
		/// <summary>
		/// Quick sorts a subset of the list with the stipulation that the sort is not stable.
		/// </summary>
		/// <typeparam name="TKey">Type of the key items.</typeparam>
		/// <typeparam name="TValue">Type of the value items.</typeparam>
		/// <param name="keyList">List containing the keys.</param>
		/// <param name="valueList">List containing the values.</param>
		/// <param name="left">Lower bound to sort.</param>
		/// <param name="right">Upper bound to sort.</param>
		/// <param name="comparer">Comparer used to sort the items.</param>
		private static void QuickSort<TKey, TValue>(IList<TKey> keyList,
			IList<TValue> valueList, int left, int right, IComparer<TKey> comparer)
		{
			// Same partition as the key-only version, except that every key swap is mirrored in
			// valueList so each value stays at its key's index.
			int loIndex = left;
			int hiIndex = right;
			// Find an item about the middle of the list
			TKey midValue = keyList[loIndex + ((hiIndex - loIndex) >> 1)];
			while (true) {
				// Move towards the middle but closest index on the left side
				while (loIndex < keyList.Count && comparer.Compare(keyList[loIndex], midValue) < 0) {
					loIndex++;
				}
				// Move towards the middle but closest index on the right side
				while (hiIndex >= 0 && comparer.Compare(midValue, keyList[hiIndex]) < 0) {
					hiIndex--;
				}
				// Stop once the indices have met or crossed
				if (loIndex >= hiIndex) {
					break;
				}
				// Swap the out-of-place keys and values
				TKey tempKey = keyList[loIndex];
				keyList[loIndex] = keyList[hiIndex];
				keyList[hiIndex] = tempKey;
				TValue tempValue = valueList[loIndex];
				valueList[loIndex] = valueList[hiIndex];
				valueList[hiIndex] = tempValue;
				loIndex++;
				hiIndex--;
			}
			// Now sort over ranges that did not get resolved
			if (left < loIndex - 1) {
				QuickSort<TKey, TValue>(keyList, valueList, left, loIndex - 1, comparer);
			}
			if (right > hiIndex + 1) {
				QuickSort<TKey, TValue>(keyList, valueList, hiIndex + 1, right, comparer);
			}
		}
		/// <summary>
		/// Same as the IComparer key/value overload, but it calls the delegate.
		/// </summary>
		private static void QuickSort<TKey, TValue>(IList<TKey> keyList,
			IList<TValue> valueList, int left, int right, Comparison<TKey> comparison)
		{
			int loIndex = left;
			int hiIndex = right;
			// Find an item about the middle of the list
			TKey midValue = keyList[loIndex + ((hiIndex - loIndex) >> 1)];
			while (true) {
				// Move towards the middle but closest index on the left side
				while (loIndex < keyList.Count && comparison(keyList[loIndex], midValue) < 0) {
					loIndex++;
				}
				// Move towards the middle but closest index on the right side
				while (hiIndex >= 0 && comparison(midValue, keyList[hiIndex]) < 0) {
					hiIndex--;
				}
				// Stop once the indices have met or crossed
				if (loIndex >= hiIndex) {
					break;
				}
				// Swap the out-of-place keys and values
				TKey tempKey = keyList[loIndex];
				keyList[loIndex] = keyList[hiIndex];
				keyList[hiIndex] = tempKey;
				TValue tempValue = valueList[loIndex];
				valueList[loIndex] = valueList[hiIndex];
				valueList[hiIndex] = tempValue;
				loIndex++;
				hiIndex--;
			}
			// Now sort over ranges that did not get resolved
			if (left < loIndex - 1) {
				QuickSort<TKey, TValue>(keyList, valueList, left, loIndex - 1, comparison);
			}
			if (right > hiIndex + 1) {
				QuickSort<TKey, TValue>(keyList, valueList, hiIndex + 1, right, comparison);
			}
		}
		#endregion
	}
}
