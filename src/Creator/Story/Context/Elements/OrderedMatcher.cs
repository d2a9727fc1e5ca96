/*
 * Variant of the single-entity matcher that picks the best candidate by a configurable ordering
 * instead of drawing at random. The constructor adds an OrderingPicker child and replaces the help
 * text. Match hands the derived candidates and the ordering to the filter collection, which
 * returns the chosen element or null. The base class's candidate list is never filled, so there is
 * no walk through further candidates.
 */
using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Creator.Story.Ordering;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator.Importance;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements
{
    /// <summary>
    /// This element will match a single element from the set, filters, and ordering.
    /// </summary>
    internal abstract class OrderedMatcher<T> : Matcher<T>
        where T : class
    {
        private OrderingPicker<T> OrderingPicker;

        /// <summary>
        /// Passes only the name, so the base help text is overwritten just below and no selection
        /// bias is set.
        /// </summary>
        public OrderedMatcher(string name = null)
            : base(name)
        {
            HelpInfo = "During story resolution, a specific " + typeof(T).Name + " will be identified." + Environment.NewLine + Environment.NewLine + "The matcher will go through the " + typeof(T).Name + "(s) in the given source, keep those that pass all the filters, and then pick the best one based on the given ordering.";
            AddFixedChild(OrderingPicker = new OrderingPicker<T>());
        }

        public override bool Match()
        {
            // A repeat Match before a reset returns false but leaves MatchedElement as it was, so
            // Get keeps returning the first result.
            if (!IsMatched)
            {
                IsMatched = true;
                // A null result, whether from an empty source or because nothing passed the
                // filters, counts as no match.
                MatchedElement = FilterCollection.FirstOrDefault(Derivation.Derive(), OrderingPicker);
                return MatchedElement != null;
            }
            return false;
        }
    }

    internal class CharacterOrderedMatcher : OrderedMatcher<Character>
    {
        public CharacterOrderedMatcher()
            : base()
        {
        }
    }
    internal class HouseOrderedMatcher : OrderedMatcher<House>
    {
        public HouseOrderedMatcher()
            : base()
        {
        }
    }
    internal class StarSystemOrderedMatcher : OrderedMatcher<StarSystem>
    {
        public StarSystemOrderedMatcher()
            : base()
        {
        }
    }
    internal class FactionOrderedMatcher : OrderedMatcher<Faction>
    {
        public FactionOrderedMatcher()
            : base()
        {
        }
    }
    internal class LeagueOrderedMatcher : OrderedMatcher<League>
    {
        public LeagueOrderedMatcher()
            : base()
        {
        }
    }
}
