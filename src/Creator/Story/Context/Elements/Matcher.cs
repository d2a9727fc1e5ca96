/*
 * Picks a single story entity. The derivation produces candidates, the filter collection keeps the
 * ones that pass in ValidElementList, and one is drawn either uniformly at random or through an
 * optional weighted MatcherSelectionBias. Candidates are drawn without replacement, so repeated
 * Match calls before a reset walk through the remaining valid candidates, removing each one once
 * it is chosen. Get, HasValue and the description methods match lazily and cache MatchedElement.
 * PlayerHouseMatcher replaces the derivation with the game's player house, and
 * CharacterMatcherSelection weights characters by their importance level.
 */
using System;
using System.Collections.Generic;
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
    /// This element will match a single element, filtering it.
    /// </summary>
    internal abstract class Matcher<T> : StoryNodeContextElement<T>
        where T : class
    {
        protected DerivationPicker<T> Derivation { get; private set; }
        protected FilterCollection<T> FilterCollection { get; private set; }
        /// <summary>
        /// Set by Match and returned by Get; null means no candidate was found or every candidate
        /// has been used.
        /// </summary>
        protected T MatchedElement;

        protected bool IsMatched;
        protected bool IsRecursiveGet;
        /// <summary>
        /// Filtered candidates not yet chosen; Match removes each pick, so it cannot come back
        /// before ResetValidMatches.
        /// </summary>
        private List<T> ValidElementList = new List<T>();

        /// <summary>
        /// Optional; when set, its weight list must stay index-aligned with ValidElementList, which
        /// holds because GetNextIndex removes the same index that Match removes.
        /// </summary>
        private MatcherSelectionBias<T> SelectionBias;

        public override bool HasValue { get { return Get() != null; } }
        public override bool IsList { get { return false; } }
        public override int NumItems { get { if (Get() != null) { return 1; } return 0; } }

        public Matcher(string name = null, MatcherSelectionBias<T> selectionBias=null)
            : base(name, "During story resolution, a specific "+typeof(T).Name+" will be identified." + Environment.NewLine + Environment.NewLine + "The matcher will go through the " + typeof(T).Name + "(s) in the given source, keep those that pass all the filters, and then pick one randomly from that list.")
        {
            SelectionBias = selectionBias;
            // child where this element will continue traversing under, relative to the story event
            AddFixedChild(Derivation = new DerivationPicker<T>());
            AddFixedChild(FilterCollection = new FilterCollection<T>());
        }

        public override void SetRefs(StoryletBase story, Game game)
        {
            base.SetRefs(story, game);
            // The bias only receives the game when both are present; without a game, GetNextIndex
            // falls back to index 0.
            if (game != null && SelectionBias != null)
            {
                SelectionBias.SetRefs(game);
            }
        }
        public override bool Match()
        {
            if (!IsMatched)
            {
                IsMatched = true;
                IList<T> allValues = Derivation.Derive();
                // now apply filters
                FilterCollection.Filter(allValues, ValidElementList);
                // Weights are computed once per fill of ValidElementList, in the same order as the
                // candidates.
                if (SelectionBias != null)
                {
                    SelectionBias.Prep(ValidElementList);
                }
            }
            // Also reached on later calls: once every candidate has been taken, Match sets
            // MatchedElement to null and reports failure.
            if (ValidElementList.Count == 0)
            {
                MatchedElement = null;
                return false;
            }
            // A single candidate is taken directly, with no draw and without consulting the bias.
            if (ValidElementList.Count == 1)
            {
                MatchedElement = ValidElementList[0];
                ValidElementList.Clear();
            }
            else
            {
                // With 4 candidates and no bias, Next(4) gives an index from 0 to 3; the chosen
                // candidate is removed, so the next call draws from the remaining 3.
                int index = SelectionBias == null ? Game.Random.Next(ValidElementList.Count) : SelectionBias.GetNextIndex();
                MatchedElement = ValidElementList[index];
                ValidElementList.RemoveAt(index);
            }
            return true;
        }

        public override void ResetValidMatches()
        {
            IsMatched = false;
            MatchedElement = null;
            ValidElementList.Clear();
            Derivation.Reset();
        }

        public override void Reset()
        {
            IsRecursiveGet = false;
            ResetValidMatches();
        }

        public override T Get()
        {
            // The guard lets a nested Get during matching return the current MatchedElement
            // instead of starting another match.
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
            return MatchedElement;
        }

        public override void Populate(EventUpdate update)
        {
            update.SetParameter(VariableName, Get());
        }

        public override string GetDescriptionScript()
        {
            // Forces matching first, so the description names the matched variable whenever a
            // candidate was found.
            Get();
            if (HasValue)
            {
                return "{" + VariableName + "}";
            }
            string derivationDescription = Derivation.GetDescriptionScript();
            if (string.IsNullOrEmpty(derivationDescription))
            {
                return "some " + typeof(T).Name;
            }
            return derivationDescription + FilterCollection.GetDescriptionScript();
        }
        public override string GetExplanationScript()
        {
            string derivationDescription = Derivation.GetDescriptionScript();
            if (string.IsNullOrEmpty(derivationDescription))
            {
                return "<v>Cannot show prerequisite</v>";
            }
            return derivationDescription + FilterCollection.GetDescriptionScript();
        }
        public override IVariable GetAsSavedResult()
        {
            return SavedMatcherResult<T>.Get(this);
        }

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(Matcher<T>));
    }

    internal class CharacterMatcher : Matcher<Character>
    {
        public CharacterMatcher()
            : base(null, new CharacterMatcherSelection())
        {
        }
    }
    internal class HouseMatcher : Matcher<House>
    {
        public HouseMatcher()
            : base()
        {
        }
    }
    internal class StarSystemMatcher : Matcher<StarSystem>
    {
        public StarSystemMatcher()
            : base()
        {
        }
    }
    internal class FactionMatcher : Matcher<Faction>
    {
        public FactionMatcher()
            : base()
        {
        }
    }
    internal class LeagueMatcher : Matcher<League>
    {
        public LeagueMatcher()
            : base()
        {
        }
    }
    internal class PlayerHouseMatcher : HouseMatcher
    {
        public PlayerHouseMatcher()
        {
            // Derivation is removed from the fixed children because Match reads the player house
            // directly.
            Name = "Player House Matcher";
            HelpInfo = "Matches the player's house if it passes the given filters";
            RemoveFixedChild(Derivation);
        }
        public override string GetDefaultName()
        {
            return "PlayerHouse";
        }

        /// <summary>
        /// Overrides the candidate walk. There is only one possible element, so a second Match
        /// before a reset clears MatchedElement and returns false, after which Get returns null
        /// until ResetValidMatches.
        /// </summary>
        public override bool Match()
        {
            if (!IsMatched)
            {
                IsMatched = true;
                if (FilterCollection.PassesFilters(Game.PlayerHouse))
                {
                    MatchedElement = Game.PlayerHouse;
                    return true;
                }
                MatchedElement = null;
                return false;
            }
            MatchedElement = null;
            return false;
        }
    }

    internal abstract class MatcherSelectionBias<T>
    {
        protected Game Game { get; private set; }
        protected abstract float GetWeight(T t);
        /// <summary>
        /// Total of the current weights, reduced as picks are removed so each draw covers only the
        /// remaining candidates.
        /// </summary>
        private float SumWeights;
        public void SetRefs(Game game)
        {
            Game = game;
        }
        public void Prep(IList<T> valueList)
        {
            WeightList.Clear();
            SumWeights = 0;
            for (int index = 0; index < valueList.Count; index++)
            {
                // Negative weights become 0; a zero-weight candidate can never satisfy the draw
                // check and is only chosen as the final fallback index.
                float weight = Math.Max(0, GetWeight(valueList[index]));
                WeightList.Add(weight);
                SumWeights += weight;
            }
        }

        public int GetNextIndex()
        {
            // With no game, or with at most one weight, index 0 is returned without a draw.
            if (Game == null || WeightList.Count <= 1)
            {
                return 0;
            }
            // Walks the weights, subtracting each one until the draw falls inside a weight; the
            // last index is the default, so rounding can never step past the end. For example,
            // weights 0.2, 0.6 and 1.0 (sum 1.8) with a random 0.5 give a draw of 0.9. That is not
            // below 0.2 (0.7 left) and not below 0.6 (0.1 left), so index 2 is chosen.
            float draw = Game.Random.NextFloat() * SumWeights;
            int index = WeightList.Count - 1;
            for (int listIndex = 0; listIndex < WeightList.Count - 1; listIndex++)
            {
                if (draw < WeightList[listIndex])
                {
                    index = listIndex;
                    break;
                }
                draw -= WeightList[listIndex];
            }
            // Clamped at 0 so float rounding cannot leave a negative sum.
            SumWeights = Math.Max(0, SumWeights - WeightList[index]);
            WeightList.RemoveAt(index);
            return index;
        }
        private List<float> WeightList = new List<float>();
    }


    internal class CharacterMatcherSelection : MatcherSelectionBias<Character>
    {
        /// <summary>
        /// Indexed by the importance level's integer value, which must lie between 0 and 4. Between
        /// one lowest-level and one highest-level character, the weights 0.2 and 1.0 give chances
        /// of 1/6 and 5/6.
        /// </summary>
        private static float[] ImportanceToKeyMap = new float[] { .2f, .4f, .6f, .8f, 1f };
        public static float GetKey(ImportanceLevel lvl)
        {
            return ImportanceToKeyMap[(int)lvl];
        }
        protected override float GetWeight(Character character)
        {
            return GetKey(character.Get<CharacterImportanceCache>().ImportanceLevel);
        }
    }
}
