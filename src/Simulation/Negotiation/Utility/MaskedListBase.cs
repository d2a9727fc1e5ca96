using Telmetra.StarDynasties.Engine.Memory.Collections;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility
{
	/// <summary>
	/// Provides a copy-on-write way to modify lists.
	/// </summary>
	/// <typeparam name="T">The list type.</typeparam>
	abstract class MaskedListBase<T> : IList<T>, IResettableMask
	{
		/// <summary>
		/// The moral mask that, when set to negotiating is true, will cause reset of all masked data.
		/// </summary>
		readonly MaskResetter Resetter;

		/// <summary>
		/// Whether a mask is present - if true, then some list operations must operate on the masked list instead of the real one.
		/// </summary>
		bool IsMasking;

		/// <summary>
		/// The list that is written too during a mask.
		/// </summary>
		readonly List<T> _MaskedList = new List<T>();

		/// <summary>
		/// Gets the number of items in the real list.
		/// </summary>
		protected abstract int CountUnmasked { get; }

		/// <summary>
		/// Construct a new MaskedListBase.
		/// </summary>
		/// <param name="game">The game.</param>
		public MaskedListBase(Game game)
		{
			// Every masked list registers with the shared resetter of the negotiation domain,
			// which clears masks with ClearMasking.
			Resetter = game.Domains.Get<NegotiationDom>().MaskResetter;
		}

		/// <summary>
		/// Clears the contents of the mask and allows the masked list to read from the real list.
		/// </summary>
		public void ClearMasking()
		{
			IsMasking = false;
			_MaskedList.Clear();
		}

		/// <summary>
		/// Get the number of items currently in this collection.
		/// </summary>
		public int Count => IsNowMasking() ? _MaskedList.Count : CountUnmasked;

		/// <summary>
		/// Get whether this is a read-only collection.  Always returns false.
		/// </summary>
		public bool IsReadOnly => false;

		/// <summary>
		/// Get the index of the given item, or -1 if not present.
		/// </summary>
		/// <param name="item">The item being searched for.</param>
		public int IndexOf(T item)
		{
			if(IsNowMasking())
			{
				return _MaskedList.IndexOf(item);
			}

			return IndexOfUnmasked(item);
		}

		/// <summary>
		/// Inserts an item at the specified index.
		/// </summary>
		/// <param name="index">The index to insert the item into.</param>
		/// <param name="item">The item to be inserted.</param>
		public void Insert(int index, T item)
		{
			// Any write first copies the real list into the mask, so the real list is never
			// changed through this class.
			if(!IsMasking)
				BeginMasking();

			_MaskedList.Insert(index, item);
		}

		/// <summary>
		/// Removes an item at the specified index.
		/// </summary>
		public void RemoveAt(int index)
		{
			if(!IsMasking)
				BeginMasking();

			_MaskedList.RemoveAt(index);
		}

		/// <summary>
		/// Adds an item at the end of the list.
		/// </summary>
		/// <param name="item">The item to be inserted.</param>
		public void Add(T item)
		{
			if(!IsMasking)
				BeginMasking();

			_MaskedList.Add(item);
		}

		/// <summary>
		/// Removes all items from the collection.
		/// </summary>
		public void Clear()
		{
			if(!IsMasking)
				BeginMasking();

			_MaskedList.Clear();
		}

		/// <summary>
		/// Gets an object indicating whether the given item is present at least once.
		/// </summary>
		/// <param name="item">The item being searched for.</param>
		public bool Contains(T item)
		{
			if(IsNowMasking())
			{
				return _MaskedList.Contains(item);
			}

			return ContainsUnmasked(item);
		}

		/// <summary>
		/// Copies all of the items in this collection to the given array.
		/// </summary>
		/// <param name="array">The array the entries in this collection should be copied to.</param>
		/// <param name="arrayIndex">The index inside the array to begin copying. Must have enough space to hold all items in this collection.</param>
		public void CopyTo(T[] array, int arrayIndex)
		{
			if(IsNowMasking())
			{
				_MaskedList.CopyTo(array, arrayIndex);
				return;
			}
			CopyToUnmasked(array, arrayIndex);
		}

		/// <summary>
		/// Removes an item from this collection.
		/// </summary>
		/// <param name="item">The item to be removed.</param>
		public bool Remove(T item)
		{
			if(!IsMasking)
				BeginMasking();

			return _MaskedList.Remove(item);
		}

		/// <summary>
		/// Fill the masked list the first time it is used.
		/// </summary>
		protected abstract void Fill(IList<T> maskedList);

		/// <summary>
		/// Gets an enumerator providing access to the items in the collection.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			if(IsNowMasking())
			{
				return _MaskedList.GetEnumerator();
			}

			return GetEnumeratorUnmasked();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			if(IsNowMasking())
				return ((IEnumerable)_MaskedList).GetEnumerator();

			return GetNonGenericEnumeratorUnmasked();
		}

		/// <summary>
		/// Gets the item at the specified index.
		/// </summary>
		public T this[int index]
		{
			get
			{
				if(IsNowMasking())
					return _MaskedList[index];

				return GetValueUnmasked(index);
			}
			set
			{
				if(!IsMasking)
					BeginMasking();

				_MaskedList[index] = value;
			}
		}

		/// <summary>
		/// Checks if masking should begin due to factors outside this class' control.
		/// </summary>
		protected virtual bool ShouldBeginMasking()
		{
			return false;
		}

		/// <summary>
		/// Gets an item from the orignal, unmasked list.
		/// </summary>
		protected abstract T GetValueUnmasked(int index);

		/// <summary>
		/// Gets an object indicating whether the real list contains the given item.
		/// </summary>
		protected virtual bool ContainsUnmasked(T item)
		{
			// Subclasses that do not override these unmasked reads throw once a read reaches the
			// real list.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Gets the index of the item in the real list.
		/// </summary>
		protected virtual int IndexOfUnmasked(T item)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Copies contents of real list to the given array.
		/// </summary>
		protected virtual void CopyToUnmasked(T[] array, int arrayIndex)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Gets an enumerator for from the real list.
		/// </summary>
		protected virtual IEnumerator<T> GetEnumeratorUnmasked()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Gets a non-generic enumerator for real list.
		/// </summary>
		protected virtual IEnumerator GetNonGenericEnumeratorUnmasked()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Forcibly masks this list, preventing further modifications to the original list.
		/// </summary>
		public void BeginMasking()
		{
			// Setting the flag before Fill keeps the copy from running twice; calling this while
			// already masking registers again and appends the real list a second time.
			IsMasking = true;

			Resetter.RegisterForReset(this);

			Fill(_MaskedList);
		}

		/// <summary>
		/// Gets whether the masked list should be used for operations.
		/// </summary>
		bool IsNowMasking()
		{
			if(IsMasking)
				return true;
			
			// Reads may start masking on their own when a subclass says so, so that later reads
			// and writes agree.
			if(ShouldBeginMasking())
			{
				BeginMasking();
				return true;
			}

			return false;
		}
	}
}
