/*
 * Builds a list of story entities by deriving a source collection, keeping the items that pass
 * every filter, and then keeping each survivor only with the configured random percentage. The
 * fixed children created in the constructor hold this configuration, and OnRefsUpdated turns the
 * percentage into the probability that Match reads. Matching is lazy: HasValue, NumItems, Get,
 * both Populate methods and GetDescriptionScript all go through Get. Get runs Match once and
 * caches the result in MatchedElementList until ResetValidMatches or Reset clears it. The typed
 * subclasses at the end only fix the entity type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Saved;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Creator.Story.Ordering;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator.Importance;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements
{
    /// <summary>
    /// This element will match zero or more entities.
    /// </summary>
    internal abstract class ListMatcher<T> : StoryNodeContextElement<IList<T>>
    {
        /// <summary>
        /// Supplies the unfiltered source items; ResetValidMatches also resets it, so the next
        /// Match starts from a reset derivation.
        /// </summary>
        private DerivationPicker<T> Derivation;
        /// <summary>
        /// Upper bound for naming matched items one by one in GetDescriptionScript; larger lists
        /// fall back to the derivation description.
        /// </summary>
        private const int MaxElementsToEnumerate = 5;
        private FilterCollection<T> FilterCollection;
        /// <summary>
        /// Ranges from 0 to 100 with a default of 100; OnRefsUpdated converts it to ReturnProb.
        /// </summary>
        private StoryNumberNode ReturnedPercentage;
        private StoryBoolNode MakeAvailableForText;

        /// <summary>
        /// Filled by Match and cleared only by ResetValidMatches, so repeated Get calls return the
        /// same items until a reset.
        /// </summary>
        private XList<T> MatchedElementList;
        private bool IsMatched;
        /// <summary>
        /// Set while Get is running, so a nested Get reached from the derivation or a filter during
        /// matching skips matching and returns the list as filled so far.
        /// </summary>
        private bool IsRecursiveGet;
        /// <summary>
        /// Probability from 0 to 1 that a filtered item is kept; a percentage of 25 gives 0.25.
        /// </summary>
        private float ReturnProb;

        public override bool HasValue { get { Get();return MatchedElementList.Count>0; } }
        public override bool IsList { get { return true; } }
        public override int NumItems { get { Get(); return MatchedElementList.Count; } }

        public ListMatcher(string name = null, string helpInfo = null) : base(name, helpInfo)
        {
            if (HelpInfo == null)
            {
                HelpInfo = "During story resolution, a list of " + typeof(T).Name + "s will be identified." + Environment.NewLine + Environment.NewLine + "The matcher will go through the " + typeof(T).Name + "(s) in the given source, and add the ones that pass all the filters to the list." + Environment.NewLine + Environment.NewLine + "This context element can also be configured so that it returns only a subset of the list (at random).";
            }
            MatchedElementList = new XList<T>();
            // child where this element will continue traversing under, relative to the story event
            AddFixedChild(Derivation = new DerivationPicker<T>());
            AddFixedChild(FilterCollection = new FilterCollection<T>());
            AddFixedChild(ReturnedPercentage = new StoryNumberNode("Returned Percentage", "This provides a mechanism to use only a subset of the matching list (chosen at random)", 100, 0, 100));
            AddFixedChild(MakeAvailableForText = new StoryBoolNode("Make Available to Text", "For performance reasons, lists are not automatically available for reference in text.  If you want to print a list (e.g. in the update description), you must check this option first.", false));
        }

        public override string GetDefaultName()
        {
            return typeof(T).Name + "List";
        }

        protected override void OnRefsUpdated()
        {
            if (Game != null)
            {
                // Only refreshed when a game is attached; otherwise the previous value stays.
                ReturnProb = ReturnedPercentage.GetValue()/100f;
            }
        }
        public override bool Match()
        {
            // A second Match before a reset returns false and leaves the list untouched, so
            // callers read the outcome through Get or HasValue.
            if (!IsMatched)
            {
                IsMatched = true;
                IList<T> allValues = Derivation.Derive();
                for (int index = 0; index < allValues.Count; index++)
                {
                    if (FilterCollection.PassesFilters(allValues[index]))
                    {
                        // ok we've passed all tests now.
                        // see if we should return it
                        if (ReturnProb == 1 || Game.Random.NextFloat() < ReturnProb)
                        {
                            MatchedElementList.Add(allValues[index]);
                        }
                    }
                }
                // An empty result counts as no match even when the derivation produced items.
                return MatchedElementList.Count > 0;
            }
            return false;
        }

        public override void ResetValidMatches()
        {
            IsMatched = false;
            MatchedElementList.Clear();
            Derivation.Reset();
        }

        public override void Reset()
        {
            // Clearing the guard here recovers from a Get that did not complete, since only a
            // completed Get clears it.
            IsRecursiveGet = false;
            ResetValidMatches();
        }

        public override IList<T> Get()
        {
            if (!IsRecursiveGet)
            {
                IsRecursiveGet = true;
                // make sure we're calling get where it's legal
                Story.Context.EnsureCanGet();
                if (!IsMatched)
                {
                    // not previously matched.  need to match
                    Match();
                }
                IsRecursiveGet = false;
            }
            return MatchedElementList.AsReadOnlyReuse();
        }
        public override void Populate(EventUpdate update)
        {
            // When unchecked, the list is left out of the parameters entirely and no match is
            // forced.
            if (MakeAvailableForText.IsChecked)
            {
                Get();
                // A new PersistableList wraps the matched items each time this runs.
                update.SetParameter(VariableName, new PersistableList<T>(MatchedElementList));
            }
        }

        public override void Populate(Dictionary<string, object> parameterDictionary)
        {
            if (MakeAvailableForText.IsChecked)
            {
                Get();
                parameterDictionary[VariableName] = new PersistableList<T>(MatchedElementList);
            }
        }

        public override string GetDescriptionScript()
        {
            Get();
            // The explicit list form is used only when no random subset is taken, the list is
            // exposed to text, and it holds 1 to 5 items; for example, 3 matches at 100 percent
            // give {listAsSentence(Name)}.
            if (ReturnedPercentage.GetValue() == 100 && MakeAvailableForText.IsChecked && MatchedElementList.Count > 0 && MatchedElementList.Count <= MaxElementsToEnumerate)
            {
                return "{listAsSentence(" + VariableName + ")}";
            }
            string derivationDescription = Derivation.GetDescriptionScript();
            if (string.IsNullOrEmpty(derivationDescription))
            {
                return "some " + typeof(T).Name + "s";
            }
            // Starts as null, and concatenating null with a string yields just the string, so at
            // 100 percent no prefix appears. At 40 percent the result begins with "<v>40%</v> of",
            // followed by the derivation and filter descriptions.
            string retVal = null;
            if (ReturnedPercentage.GetValue() < 100)
            {
                retVal += "<v>" + ReturnedPercentage.GetValue().ToString("n0") + "%</v> of ";
            }
            return retVal + derivationDescription + FilterCollection.GetDescriptionScript();
        }
        public override string GetExplanationScript()
        {
            // Unlike GetDescriptionScript, this never forces a match and ignores the percentage.
            string derivationDescription = Derivation.GetDescriptionScript();
            if (string.IsNullOrEmpty(derivationDescription))
            {
                return "<v>Cannot show prerequisite</v>";
            }
            return derivationDescription + FilterCollection.GetDescriptionScript();
        }
        public override IVariable GetAsSavedResult()
        {
            return SavedListMatcherResult<T>.Get(this);
        }
    }


    internal class CharacterListMatcher : ListMatcher<Character>
    {
        public CharacterListMatcher()
            : base()
        {
        }
    }
    internal class HouseListMatcher : ListMatcher<House>
    {
        public HouseListMatcher()
            : base()
        {
        }
    }
    internal class StarSystemListMatcher : ListMatcher<StarSystem>
    {
        public StarSystemListMatcher()
            : base()
        {
        }
    }
    internal class FactionListMatcher : ListMatcher<Faction>
    {
        public FactionListMatcher()
            : base()
        {
        }
    }
    internal class LeagueListMatcher : ListMatcher<League>
    {
        public LeagueListMatcher()
            : base()
        {
        }
    }
}
