/*
 * Story context element that holds one gathering and lets it through a filter collection. The
 * result of filtering is cached: Match runs the filters once, until ResetValidMatches or Reset
 * clears the flags, and Get gives the gathering only if it passed. The Populate methods read the
 * raw field, so they publish the occasion even for a gathering the filters reject.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.StoryEvents
{
    [HideFromEditor]
    class RelatedGathering : StoryNodeContextElement<Gathering>
    {
        public Gathering Gathering;

        bool IsFiltered;
        bool PassedFilters;
        FilterCollection<Gathering> FilterCollection;

        /// <summary>
        /// Both go through Get, so a gathering that fails the filters counts as no value and zero
        /// items.
        /// </summary>
        public override bool HasValue => Get() != null;
        public override bool IsList => false;
        public override int NumItems => Get() != null ? 1 : 0;

        public RelatedGathering() : this(null, null) { }
        public RelatedGathering(string name = null, string helpInfo = null, string variableName = null) : base(name, helpInfo)
        {
            IsMandatory = true;
            DisableMandatoryToggle();
            SetVariableName(variableName);

            AddFixedChild(FilterCollection = new FilterCollection<Gathering>());
        }

        /// <summary>
        /// After the first call it returns false without filtering again, even if the gathering
        /// passed; the cached outcome lives in PassedFilters.
        /// </summary>
        public override bool Match()
        {
            if (IsFiltered) return false;
            IsFiltered = true;

            PassedFilters = FilterCollection.PassesFilters(Gathering);
            return PassedFilters;
        }

        /// <summary>
        /// Clears only the cache, so the same gathering is filtered afresh on the next Get.
        /// </summary>
        public override void ResetValidMatches()
        {
            IsFiltered = false;
            PassedFilters = false;
        }

        public override void Reset()
        {
            ResetValidMatches();
            Gathering = null;
        }

        /// <summary>
        /// Filters lazily on first access after a reset, once the context allows reads.
        /// </summary>
        public override Gathering Get()
        {
            Story.Context.EnsureCanGet();
            if (!IsFiltered) Match();
            return PassedFilters ? Gathering : null;
        }

        public override void Populate(EventUpdate update)
        {
            if (Gathering == null) return;
            update.SetParameter("Occasion", Gathering.Occasion);
        }

        public override void Populate(System.Collections.Generic.Dictionary<string, object> parameterDictionary)
        {
            if (Gathering == null) return;
            parameterDictionary["Occasion"] = Gathering.Occasion;
        }

        public override string GetDescriptionScript() => null;
        public override string GetExplanationScript() => null;
        public override IVariable GetAsSavedResult() => null;
    }
}
