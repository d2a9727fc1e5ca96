/*
 * A list link that serves directly as a derivation: Derive writes the linked values into an
 * internal list and returns it, and Reset empties that list. The subclasses only fix the element
 * type.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements
{
	internal abstract class DerivedList<T> : ListLink<T>, IDerivation<T> where T : class
	{
		#region Derivation members
		private XList<T> _DerivedList = new XList<T>();

		public void Reset()
		{
			_DerivedList.Clear();
		}

		public IList<T> Derive()
		{
			// The link writes its current values into the internal list, and the result is built
			// from that same list.
			Get(_DerivedList);
			return _DerivedList.AsReadOnlyReuse();
		}
		#endregion

		protected DerivedList() : base(null)
		{
		}
	}

	internal class FromCharacterMatcher : DerivedList<Character>
	{
		public FromCharacterMatcher() {}
	}

	internal class FromStarSystemMatcher : DerivedList<StarSystem>
	{
		public FromStarSystemMatcher() {}
	}

	internal class FromHouseMatcher : DerivedList<House>
	{
		public FromHouseMatcher() {}
	}

	internal class FromFactionMatcher : DerivedList<Faction>
	{
		public FromFactionMatcher() {}
	}

	internal class FromLeagueMatcher : DerivedList<Data.Entities.League>
	{
		public FromLeagueMatcher() {}
	}
}
