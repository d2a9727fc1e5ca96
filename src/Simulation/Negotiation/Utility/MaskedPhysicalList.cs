using Telmetra.StarDynasties.Engine.Memory;
using System.Collections;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility
{
	/// <summary>
	/// Provides a copy-on-write way to modify lists.
	/// </summary>
	/// <typeparam name="T">The list type.</typeparam>
	class MaskedPhysicalList<T> : MaskedListBase<T>
	{
		/// <summary>
		/// Never written by this class; all changes go to the masked copy.
		/// </summary>
		readonly IList<T> RealList;

		protected override int CountUnmasked => RealList.Count;

		public MaskedPhysicalList(Game game, IList<T> realList) : base(game)
		{
			RealList = realList;
		}

		/// <summary>
		/// Fill the masked list the first time it is used.
		/// </summary>
		protected override void Fill(IList<T> maskedList)
		{
			// Copies the real list as it stands at the first write, so later changes to the real
			// list are not seen until the mask is cleared.
			maskedList.AddFromList(RealList);
		}

		/// <summary>
		/// Gets an object indicating whether the real list contains the given item.
		/// </summary>
		protected override bool ContainsUnmasked(T item)
		{
			return RealList.Contains(item);
		}

		/// <summary>
		/// Copies contents of real list to the given array.
		/// </summary>
		protected override void CopyToUnmasked(T[] array, int arrayIndex)
		{
			RealList.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Gets an enumerator for from the real list.
		/// </summary>
		protected override IEnumerator<T> GetEnumeratorUnmasked()
		{
			return RealList.GetEnumerator();
		}

		/// <summary>
		/// Gets a non-generic enumerator for real list.
		/// </summary>
		protected override IEnumerator GetNonGenericEnumeratorUnmasked()
		{
			return ((IEnumerable)RealList).GetEnumerator();
		}

		/// <summary>
		/// Gets an item from the orignal, unmasked list.
		/// </summary>
		protected override T GetValueUnmasked(int index) { return RealList[index]; }

		/// <summary>
		/// Gets the index of the item in the real list.
		/// </summary>
		protected override int IndexOfUnmasked(T item) { return RealList.IndexOf(item); }
	}
}
