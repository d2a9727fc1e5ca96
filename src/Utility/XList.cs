using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Telmetra.StarDynasties.Engine.Utility
{
    /// <summary>
    /// A List&lt;T&gt; implementation that allows a user to retrieve a single AsReadOnly wrapper by calling
    /// AsReadOnlyReuse.
    /// </summary>
    /// <typeparam name="T">Type contained within the list</typeparam>
    public class XList<T> : List<T>
	{
		// To reuse the single wrapper
		ReadOnlyCollection<T> SingleReadOnlyWrapper;

		public XList()
			: base()
		{ }
		public XList(int capacity)
			: base(capacity)
		{ }
		public XList(IEnumerable<T> collection)
			: base(collection)
		{ }

		/// <summary>
		/// The wrapper is created on the first call and returned on every later call. It is a live
		/// view, so later changes to the list show through it.
		/// </summary>
		public ReadOnlyCollection<T> AsReadOnlyReuse()
		{
			if (SingleReadOnlyWrapper == null)
				SingleReadOnlyWrapper = AsReadOnly();

			return SingleReadOnlyWrapper;
		}

		/// <summary>
		/// All callers for a given T share this collection. Its backing list is never exposed, so
		/// the collection always stays empty.
		/// </summary>
		internal static ReadOnlyCollection<T> EmptyCollection = new ReadOnlyCollection<T>(new List<T>());
	}

	public static class XListExtensions
	{
		/// <summary>
		/// If the list is null, then an empty list is returned. Otherwise AsReadOnlyReuse is called
		/// </summary>
		/// <typeparam name="T">Type of object to encapsulate</typeparam>
		/// <param name="list">List to be wrapped (referenced)</param>
		/// <returns>ReadOnly view of the list</returns>
		public static ReadOnlyCollection<T> AsReadOnlyReuseSafe<T>(this XList<T> list)
		{
			if (list == null)
				return XList<T>.EmptyCollection;
			else
				return list.AsReadOnlyReuse();
		}
	}
}
