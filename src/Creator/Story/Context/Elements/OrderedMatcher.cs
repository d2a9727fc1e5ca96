using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Creator.Story.Alternative;
using Telmetra.StarDynasties.Engine.Creator.Story.Compare;
using Telmetra.StarDynasties.Engine.Creator.Story.Compare.Comparers.Json;
using Telmetra.StarDynasties.Engine.Creator.Story.Compare.Comparers.Scripted;
using Telmetra.StarDynasties.Engine.Creator.Story.Compare.Grouping;
using Telmetra.StarDynasties.Engine.Creator.Story.Compare.Primitive;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Match;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Ref;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.ResultValue;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter.Filters;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter.Filters.Character;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter.Filters.Faction;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter.Filters.House;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter.Filters.League;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter.Filters.StarSystem;
using Telmetra.StarDynasties.Engine.Creator.Story.Foreach;
using Telmetra.StarDynasties.Engine.Creator.Story.Modifier;
using Telmetra.StarDynasties.Engine.Creator.Story.Modifier.Modifiers;
using Telmetra.StarDynasties.Engine.Creator.Story.Modifier.Modifiers.Character;
using Telmetra.StarDynasties.Engine.Creator.Story.Modifier.Modifiers.Character.Attributes;
using Telmetra.StarDynasties.Engine.Creator.Story.Modifier.Modifiers.Character.Attributes.Growth;
using Telmetra.StarDynasties.Engine.Creator.Story.Modifier.Modifiers.Character.Attributes.Growth.Formula;
using Telmetra.StarDynasties.Engine.Creator.Story.Modifier.Modifiers.Character.Personality;
using Telmetra.StarDynasties.Engine.Creator.Story.Modifier.Modifiers.Faction;
using Telmetra.StarDynasties.Engine.Creator.Story.Modifier.Modifiers.House;
using Telmetra.StarDynasties.Engine.Creator.Story.Modifier.Modifiers.Scripting;
using Telmetra.StarDynasties.Engine.Creator.Story.Modifier.Modifiers.Starsystem;
using Telmetra.StarDynasties.Engine.Creator.Story.Modifier.Modifiers.User;
using Telmetra.StarDynasties.Engine.Creator.Story.Ordering;
using Telmetra.StarDynasties.Engine.Creator.Story.Trigger;
using Telmetra.StarDynasties.Engine.Creator.Story.Trigger.Bifurcators;
using Telmetra.StarDynasties.Engine.Creator.Story.Trigger.Bifurcators.ResolutionOptions;
using Telmetra.StarDynasties.Engine.Creator.Story.Trigger.Bifurcators.Timed;
using Telmetra.StarDynasties.Engine.Creator.Story.Trigger.Bifurcators.User;
using Telmetra.StarDynasties.Engine.Creator.Story.Trigger.Timer.Condition;
using Telmetra.StarDynasties.Engine.Creator.Story.Type;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Data.Entities.Chrono;
using Telmetra.StarDynasties.Engine.Data.Entities.DataTracking;
using Telmetra.StarDynasties.Engine.Evaluator.Areas;
using Telmetra.StarDynasties.Engine.Evaluator.Attribute;
using Telmetra.StarDynasties.Engine.Evaluator.Builtins;
using Telmetra.StarDynasties.Engine.Evaluator.Chronology;
using Telmetra.StarDynasties.Engine.Evaluator.Data;
using Telmetra.StarDynasties.Engine.Evaluator.Data.Eval;
using Telmetra.StarDynasties.Engine.Evaluator.Faction;
using Telmetra.StarDynasties.Engine.Evaluator.Feature;
using Telmetra.StarDynasties.Engine.Evaluator.Import;
using Telmetra.StarDynasties.Engine.Evaluator.Importance;
using Telmetra.StarDynasties.Engine.Evaluator.Opinions;
using Telmetra.StarDynasties.Engine.Evaluator.Position;
using Telmetra.StarDynasties.Engine.Evaluator.Region;
using Telmetra.StarDynasties.Engine.Evaluator.Reputation;
using Telmetra.StarDynasties.Engine.Evaluator.Relationships;
using Telmetra.StarDynasties.Engine.Evaluator.ResourceDemand;
using Telmetra.StarDynasties.Engine.Evaluator.Trend;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Logging.Logs.Game.ImportLoggers;
using Telmetra.StarDynasties.Engine.Types;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Creator.Mod.Content;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements
{
    /// <summary>
    /// This element will match a single element from the set, filters, and ordering.
    /// </summary>
    internal abstract class OrderedMatcher<T> : Matcher<T>
        where T : class
    {
        /// <summary>
        /// Decides which of the filtered candidates is chosen; there is no random pick and no list
        /// of remaining candidates.
        /// </summary>
        private OrderingPicker<T> OrderingPicker;

        public OrderedMatcher(string name = null)
            : base(name)
        {
            // Replaces the help text that the base constructor set, because the selection rule is
            // different here.
            HelpInfo = "During story resolution, a specific " + typeof(T).Name + " will be identified." + Environment.NewLine + Environment.NewLine + "The matcher will go through the " + typeof(T).Name + "(s) in the given source, keep those that pass all the filters, and then pick the best one based on the given ordering.";
            AddFixedChild(OrderingPicker = new OrderingPicker<T>());
        }

        /// <summary>
        /// Picks the first candidate that passes the filters under the ordering. Unlike
        /// Matcher.Match, it returns false on every call after the first until a reset, and it
        /// keeps the earlier result rather than moving on to another candidate.
        /// </summary>
        public override bool Match()
        {
            if (!IsMatched)
            {
                IsMatched = true;
                // The result is null when no candidate passes the filters, and HasValue then
                // reports false.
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
