/*
 * Exposes an element handed over from a chained story event, but only when that element passes
 * this element's filters. SetPassedElement, reached through the IPassedMatcher interface, stores
 * the incoming value. Match filters it once and caches the outcome in MatchedElement, while Get,
 * HasValue and NumItems match lazily through the same re-entry guard the other matchers use. When
 * nothing was passed or the filters reject it, Get returns null and the description scripts return
 * null.
 */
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
    /// This element will match the element passed in from a chained story event, if it passes the filters.
    /// </summary>
    internal abstract class PassedMatcher<T> : StoryNodeContextElement<T>, IPassedMatcher
        where T : class
    {
        /// <summary>
        /// Survives Reset and ResetValidMatches; only a new SetPassedElement replaces it, so a
        /// re-match filters the same element again.
        /// </summary>
        private T PassedElement;
        private FilterCollection<T> FilterCollection;
        private T MatchedElement;
        private bool IsMatched;
        private bool IsRecursiveGet;

        public override bool HasValue { get { return Get() != null; } }
        public override bool IsList { get { return false; } }
        public override int NumItems { get { if (Get() != null) { return 1; } return 0; } }

        public PassedMatcher(string name = null)
            : base(name, "This matcher will only have a value if the story event is chained from another story event, and the appropriate " + typeof(T).Name + " is passed.  The matcher will not match if the passed " + typeof(T).Name + " does not pass the associated filters.")
        {
            // child where this element will continue traversing under, relative to the story event
            AddFixedChild(FilterCollection = new FilterCollection<T>());
        }

        public override bool Match()
        {
            // Only the first call after a reset filters; later calls return false without changing
            // MatchedElement.
            if (!IsMatched)
            {
                IsMatched = true;
                MatchedElement = FilterCollection.PassesFilters(PassedElement) ? PassedElement : null;
                return MatchedElement != null;
            }
            return false;
        }

        public override void ResetValidMatches()
        {
            IsMatched = false;
            MatchedElement = null;
        }

        public override void Reset()
        {
            IsRecursiveGet = false;
            ResetValidMatches();
        }

        public override T Get()
        {
            // A nested Get during filtering skips matching and returns the current MatchedElement,
            // which is null on the first pass.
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
            // Writes the filtered value, so a rejected passed element is sent as null.
            update.SetParameter(VariableName, Get());
        }

        public override string GetDescriptionScript()
        {
            Get();
            if (HasValue)
            {
                return "{" + VariableName + "}";
            }
            // Without a value there is no fallback text, unlike the derivation-based matchers.
            return null;
        }
        public override string GetExplanationScript()
        {
            return null;
        }
        public override IVariable GetAsSavedResult()
        {
            return SavedMatcherResult<T>.Get(this);
        }
        public void SetPassedElement(object passedElement)
        {
            // The as cast stores null both for an object that is not a T and for null itself.
            PassedElement = passedElement as T;
        }
    }

    internal class PassedCharacterMatcher : PassedMatcher<Character>
    {
        public PassedCharacterMatcher()
            : base()
        {
        }
    }
    internal class PassedHouseMatcher : PassedMatcher<House>
    {
        public PassedHouseMatcher()
            : base()
        {
        }
    }
    internal class PassedStarSystemMatcher : PassedMatcher<StarSystem>
    {
        public PassedStarSystemMatcher()
            : base()
        {
        }
    }
    internal class PassedFactionMatcher : PassedMatcher<Faction>
    {
        public PassedFactionMatcher()
            : base()
        {
        }
    }
    internal class PassedLeagueMatcher : PassedMatcher<League>
    {
        public PassedLeagueMatcher()
            : base()
        {
        }
    }

}
