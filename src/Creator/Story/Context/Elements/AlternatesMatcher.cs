/*
 * Picks the first of an ordered list of linked alternates that yields a non-null value passing
 * this matcher's filters. Each later call to Match resumes after the alternate it last returned. A
 * static factory with one blueprint lets the alternates collection create its Alternate children.
 * The constructor swaps the inherited Derivation child for that collection. Dependencies of every
 * alternate are reported as non-mandatory, so a mandatory matcher of this kind does not make its
 * alternates mandatory. Five subclasses fix the element type.
 */
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements
{
	internal abstract class AlternatesMatcher<T> : Matcher<T> where T : class
	{
		#region Factory
		/// <summary>
		/// Static, so one factory is shared by all instances of each closed type, for example every
		/// AlternatesMatcher&lt;Character&gt;.
		/// </summary>
		private static readonly StoryChildNodeFactory<Alternate> DynamicChildFactory = new StoryChildNodeFactory<Alternate>(true);
		static AlternatesMatcher()
		{
			// This is the only blueprint registered, so the alternates collection creates its
			// dynamic children only as Alternate.
			DynamicChildFactory.AddBlueprint("Alternate", "Alternate", () => new Alternate());
		}
		#endregion

		private class Alternate : Link<T>
		{
			public Alternate() : base(null, false) { }
		}

		private readonly StoryCollectionNode<Alternate> AlternateList;

		/// <summary>
		/// Index of the next alternate to try. It is kept between Match calls, so repeated calls
		/// walk forward through the list instead of returning the same alternate again.
		/// </summary>
		private int MatchedAlternateIndex;

		public AlternatesMatcher(string name = null) : base(name)
		{
			this.HelpInfo = "During story resolution, the first non-empty matcher from the list of \r\n" +
			                "alternates will be used.\r\n\r\nThis matcher works slightly different to other matchers " +
			                "when it is mandatory.\r\nNormally a mandatory matcher makes its source, and any other " +
			                "matchers \r\nmentioned in its filters, automatically mandatory. The Alternates Matcher " +
			                "does \r\nnot.";
			// The Derivation child is removed, and the alternates collection is inserted as the
			// fixed child at position 2 in its place.
			RemoveFixedChild(Derivation);
			InsertFixedChild(2, AlternateList = new StoryCollectionNode<Alternate>("Alternates"));
			AlternateList.Serialization.DynamicChildFactory = DynamicChildFactory;
			AlternateList.Serialization.FixedChildBlueprintName = "Alternate";
			AlternateList.Serialization.Mode = SerializationMode.AppendToParent;
		}

		#region Overrides of Matcher
		public override bool Match()
		{
			// The index restarts at 0 only on the first match attempt; later calls continue from
			// the saved position.
			if (!IsMatched)
			{
				IsMatched = true;
				MatchedAlternateIndex = 0;
			}
			while (MatchedAlternateIndex < AlternateList.NumDynamicChildren)
			{
				T result = (AlternateList.GetChild(MatchedAlternateIndex) as Alternate).Get();
				// The index advances before the test, so the alternate returned now is not
				// retried. Example: with three alternates, where 0 yields null and 1 passes, the
				// first call returns alternate 1 and leaves the index at 2, so a second call tries
				// only alternate 2.
				MatchedAlternateIndex++;
				if (result != null && FilterCollection.PassesFilters(result))
				{
					MatchedElement = result;
					return true;
				}
			}
			// The list is exhausted. IsMatched stays true and the index stays at the end, so
			// further calls also return false.
			MatchedElement = null;
			return false;
		}

		/// <summary>
		/// mandatoryDependencyList is left untouched; every alternate's dependencies go to the
		/// non-mandatory list, as the help text describes.
		/// </summary>
		public override void AppendDependencies(IList<IVariable> mandatoryDependencyList,
			IList<IVariable> nonMandatoryDependencyList)
		{
			for (int i = 0; i < AlternateList.NumDynamicChildren; i++)
				(AlternateList.GetChild(i) as Alternate).AppendDependencies(nonMandatoryDependencyList);
		}
		#endregion
	}

	internal class CharacterAlternatesMatcher : AlternatesMatcher<Character>
	{
		public CharacterAlternatesMatcher() { }
	}

	internal class HouseAlternatesMatcher : AlternatesMatcher<House>
	{
		public HouseAlternatesMatcher() { }
	}

	internal class StarSystemAlternatesMatcher : AlternatesMatcher<StarSystem>
	{
		public StarSystemAlternatesMatcher() { }
	}

	internal class FactionAlternatesMatcher : AlternatesMatcher<Faction>
	{
		public FactionAlternatesMatcher() { }
	}

	internal class LeagueAlternatesMatcher : AlternatesMatcher<Data.Entities.League>
	{
		public LeagueAlternatesMatcher() { }
	}
}
