/*
 * Defines story context elements whose values are supplied from outside before resolution rather
 * than derived: a single starting entity, a prepopulated entity list and a non-entity value, plus
 * typed subclasses for each entity type. The caller sets Entity or Value directly, or calls
 * SetValue for lists. Match then applies the filter collection once, and Get, HasValue and
 * NumItems match lazily and return the value only if it passed. Reset clears both the cached
 * filter outcome and the supplied value, while ResetValidMatches keeps the value so it can be
 * filtered again. None of these Get methods carries a re-entry guard.
 */
using System;
using System.Collections.Generic;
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
    [HideFromEditor]
    internal class RelatedStarSystem : RelatedEntity<StarSystem>
    {
        /// <summary>
        /// Chains with nulls, so the base defaults make the element mandatory with the toggle
        /// locked.
        /// </summary>
        public RelatedStarSystem()
            : this(null, null, null)
        {
        }
        public RelatedStarSystem(string name = null, string helpInfo = null, string variableName = null)
            : base(name, helpInfo, variableName)
        {
        }
    }
    [HideFromEditor]
    internal class RelatedCharacter : RelatedEntity<Character>
    {
        /// <summary>
        /// Passes true for both flags, so the element is mandatory and its mandatory toggle is
        /// disabled.
        /// </summary>
        public RelatedCharacter()
            : this(null, null, null, true, true)
        {
        }
        public RelatedCharacter(string name = null, string helpInfo = null, string variableName = null, bool isMandatory = true, bool isMandatoryLocked=true)
            : base(name, helpInfo, variableName, isMandatory, isMandatoryLocked)
        {
        }
    }
    [HideFromEditor]
    internal class RelatedHouse : RelatedEntity<House>
    {
        public RelatedHouse()
            : this(null, null, null, true, true)
        {
        }
        public RelatedHouse(string name = null, string helpInfo = null, string variableName = null, bool isMandatory = true, bool isMandatoryLocked = true)
            : base(name, helpInfo, variableName, isMandatory, isMandatoryLocked)
        {
        }
    }
    [HideFromEditor]
    internal class RelatedFaction : RelatedEntity<Faction>
    {
        public RelatedFaction()
            : this(null, null, null)
        {
        }
        public RelatedFaction(string name = null, string helpInfo = null, string variableName = null)
            : base(name, helpInfo, variableName)
        {
        }
    }
    [HideFromEditor]
    internal class RelatedLeague : RelatedEntity<League>
    {
        public RelatedLeague()
            : this(null, null, null)
        {
        }
        public RelatedLeague(string name = null, string helpInfo = null, string variableName = null)
            : base(name, helpInfo, variableName)
        {
        }
    }
    [HideFromEditor]
    internal class RelatedPlayerCharacter : RelatedEntity<Character>
    {
        /// <summary>
        /// Fixes the help text and the variable name PlayerCharacter; the null name is left to the
        /// base constructor.
        /// </summary>
        public RelatedPlayerCharacter()
            : base(null, "This is the player character", "PlayerCharacter", true, true)
        {
        }
    }

    /// <summary>
    /// This is the representation of the entity used to init the story.
    /// </summary>
    internal abstract class RelatedEntity<T> : StoryNodeContextElement<T>
        where T : class
    {
        /// <summary>
        /// Assigned from outside before matching; Reset sets it back to null.
        /// </summary>
        public T Entity;

        /// <summary>
        /// Becomes true once Match has run; Get only calls Match while it is false.
        /// </summary>
        protected bool IsFiltered;
        /// <summary>
        /// Cached result of the last filtering; Get returns Entity only when this is true.
        /// </summary>
        protected bool PassedFilters;

        private FilterCollection<T> FilterCollection;

        public override bool HasValue { get { return Get() != null; } }
        public override bool IsList { get { return false; } }
        public override int NumItems { get { if (Get() != null) { return 1; } return 0; } }

        public RelatedEntity(string name = null, string helpInfo = null, string variableName = null, bool isMandatory = true, bool isMandatoryLocked = true)
            : base(name, helpInfo)
        {
            if (HelpInfo == null)
            {
                HelpInfo = "This " + typeof(T).Name + " is the starting point of this story.  The game will try to resolve this story for every enabled " + typeof(T).Name + " in the world that pass the given filters.";
            }
            // When isMandatoryLocked is false, this flag is only a starting value that the toggle
            // can change.
            IsMandatory = isMandatory;
            if (isMandatoryLocked)
            {
                DisableMandatoryToggle();
            }
            SetVariableName(variableName);
            // child where this element will continue traversing under, relative to the story event
            AddFixedChild(FilterCollection = new FilterCollection<T>());
        }

        public override bool Match()
        {
            if (!IsFiltered)
            {
                IsFiltered = true;
                // AdditionalFilterCheck runs first and && short-circuits, so a subclass rejection
                // skips the filter collection entirely. If the override returns false,
                // PassedFilters is false and Get returns null even though Entity is set.
                PassedFilters = AdditionalFilterCheck(Entity) && FilterCollection.PassesFilters(Entity);
                return PassedFilters;
            }
            // Later calls before a reset return false without changing PassedFilters, so Get keeps
            // the first outcome.
            return false;
        }

        public override void ResetValidMatches()
        {
            IsFiltered = false;
            PassedFilters = false;
        }

        public override void Reset()
        {
            ResetValidMatches();
            // Clearing Entity means the next resolution must assign a new entity before matching.
            Entity = null;
        }

        /// <summary>
        /// Legality is checked on every call, since nothing returns early before that check.
        /// </summary>
        public override T Get()
        {
            // make sure we're calling get where it's legal
            Story.Context.EnsureCanGet();
            if (!IsFiltered)
            {
                Match();
            }
            if (PassedFilters)
            {
                return Entity;
            }
            return null;
        }

        public override void Populate(EventUpdate update)
        {
            // Writes Entity directly rather than calling Get, so the parameter holds the supplied
            // entity whether or not it passed the filters, and no match is forced.
            update.SetParameter(VariableName, Entity);
        }

        public override void Populate(Dictionary<string, object> parameterDictionary)
        {
            parameterDictionary[VariableName] = Entity;
        }

        public override string GetDescriptionScript()
        {
            return "{" + VariableName + "}";
        }
        public override string GetExplanationScript()
        {
            // A null Entity yields a fixed message instead of a filter explanation.
            if (Entity == null)
            {
                return "Could not find appropriate " + typeof(T).Name;
            }
            return "{" + VariableName + "}" + FilterCollection.GetExplanationScript(Entity, false);
        }
        public override IVariable GetAsSavedResult()
        {
            return SavedMatcherResult<T>.Get(this);
        }

        /// <summary>
        /// Lets subclasses reject an entity before the configured filters run; the default accepts
        /// every entity.
        /// </summary>
        protected virtual bool AdditionalFilterCheck(T entity)
        {
            return true;
        }
    }

    /// <summary>
    /// This is a list of entities prepopulated for the story, filtered during story resolution.
    /// </summary>
    internal abstract class RelatedEntityList<T> : StoryNodeContextElement<IList<T>>
        where T : class
    {
        private const int MaxElementsToEnumerate = 5;
        private FilterCollection<T> FilterCollection;
        private StoryNumberNode ReturnedPercentage;
        private StoryBoolNode MakeAvailableForText;

        /// <summary>
        /// Source supplied through SetValue. Reset clears it but ResetValidMatches does not, so a
        /// re-match redraws the random subset from the same source.
        /// </summary>
        private XList<T> UnfilteredElementList;
        private XList<T> MatchedElementList;
        private bool IsMatched;
        /// <summary>
        /// Probability from 0 to 1 derived from ReturnedPercentage; a percentage of 50 gives 0.5.
        /// </summary>
        private float ReturnProb;

        public override bool HasValue { get { Get(); return MatchedElementList.Count > 0; } }
        public override bool IsList { get { return true; } }
        public override int NumItems { get { Get(); return MatchedElementList.Count; } }

        public RelatedEntityList(string name = null, string helpInfo = null, string variableName = null, bool isMandatory = true, bool isMandatoryLocked = true)
            : base(name, helpInfo)
        {
            if (HelpInfo == null)
            {
                HelpInfo = "This is a list of " + typeof(T).Name + " that is prepopulated for you, given the story type";
            }
            IsMandatory = isMandatory;
            if (isMandatoryLocked)
            {
                DisableMandatoryToggle();
            }
            SetVariableName(variableName);
            UnfilteredElementList = new XList<T>();
            MatchedElementList = new XList<T>();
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
                ReturnProb = ReturnedPercentage.GetValue() / 100f;
            }
        }

        public override bool Match()
        {
            if (!IsMatched)
            {
                IsMatched = true;
                for (int index = 0; index < UnfilteredElementList.Count; index++)
                {
                    if (FilterCollection.PassesFilters(UnfilteredElementList[index]))
                    {
                        // A value of exactly 1 skips the random draw; otherwise each passing item
                        // is kept independently, so at 0.5 a source of 10 passing items yields
                        // about 5, varying from match to match.
                        if (ReturnProb == 1 || Game.Random.NextFloat() < ReturnProb)
                        {
                            MatchedElementList.Add(UnfilteredElementList[index]);
                        }
                    }
                }
                // An empty result reports no match even if the source was not empty.
                return MatchedElementList.Count > 0;
            }
            return false;
        }

        public override void ResetValidMatches()
        {
            IsMatched = false;
            MatchedElementList.Clear();
        }

        public override void Reset()
        {
            ResetValidMatches();
            // After a full reset, the list must be supplied again with SetValue before it can
            // match anything.
            UnfilteredElementList.Clear();
        }

        public override IList<T> Get()
        {
            // make sure we're calling get where it's legal
            Story.Context.EnsureCanGet();
            // Match sets IsMatched before its loop, so a Get reached from inside Match skips
            // matching and returns the partly filled list.
            if (!IsMatched)
            {
                Match();
            }
            return MatchedElementList.AsReadOnlyReuse();
        }

        public override void Populate(EventUpdate update)
        {
            // The list is matched and added only when the text option is checked; otherwise the
            // parameter is absent.
            if (MakeAvailableForText.IsChecked)
            {
                Get();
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
            // Always refers to the list variable, regardless of the text option or the list size.
            return "{listAsSentence(" + VariableName + ")}";
        }
        public override string GetExplanationScript()
        {
            return "{listAsSentence(" + VariableName + ")}" + FilterCollection.GetDescriptionScript();
        }
        public override IVariable GetAsSavedResult()
        {
            return SavedListMatcherResult<T>.Get(this);
        }

        public void SetValue(IList<T> list)
        {
            // Clearing first drops items from an earlier SetValue; a null list leaves the source
            // empty.
            UnfilteredElementList.Clear();
            if (list != null)
            {
                MemoryHelper.AddFromList<T, T>(UnfilteredElementList, list);
            }
        }
    }

    [HideFromEditor]
    internal class RelatedStarSystemList : RelatedEntityList<StarSystem>
    {
        public RelatedStarSystemList()
            : this(null, null, null, true, true)
        {
        }
        public RelatedStarSystemList(string name = null, string helpInfo = null, string variableName = null, bool isMandatory = true, bool isMandatoryLocked = true)
            : base(name, helpInfo, variableName, isMandatory, isMandatoryLocked)
        {
        }
    }
    [HideFromEditor]
    internal class RelatedCharacterList : RelatedEntityList<Character>
    {
        public RelatedCharacterList()
            : this(null, null, null, true, true)
        {
        }
        public RelatedCharacterList(string name = null, string helpInfo = null, string variableName = null, bool isMandatory = true, bool isMandatoryLocked = true)
            : base(name, helpInfo, variableName, isMandatory, isMandatoryLocked)
        {
        }
    }
    [HideFromEditor]
    internal class RelatedHouseList : RelatedEntityList<House>
    {
        public RelatedHouseList()
            : this(null, null, null, true, true)
        {
        }
        public RelatedHouseList(string name = null, string helpInfo = null, string variableName = null, bool isMandatory = true, bool isMandatoryLocked = true)
            : base(name, helpInfo, variableName, isMandatory, isMandatoryLocked)
        {
        }
    }
    [HideFromEditor]
    internal class RelatedFactionList : RelatedEntityList<Faction>
    {
        public RelatedFactionList()
            : this(null, null, null, true, true)
        {
        }
        public RelatedFactionList(string name = null, string helpInfo = null, string variableName = null, bool isMandatory = true, bool isMandatoryLocked = true)
            : base(name, helpInfo, variableName, isMandatory, isMandatoryLocked)
        {
        }
    }
    [HideFromEditor]
    internal class RelatedLeagueList : RelatedEntityList<League>
    {
        public RelatedLeagueList()
            : this(null, null, null, true, true)
        {
        }
        public RelatedLeagueList(string name = null, string helpInfo = null, string variableName = null, bool isMandatory = true, bool isMandatoryLocked = true)
            : base(name, helpInfo, variableName, isMandatory, isMandatoryLocked)
        {
        }
    }

    /// <summary>
    /// This is a non-entity value used to init the story.
    /// </summary>
    internal abstract class RelatedNonEntity<T> : StoryNodeContextElement<T>
        where T : class
    {
        /// <summary>
        /// Assigned from outside before matching; Reset clears it.
        /// </summary>
        public T Value;

        private bool IsFiltered;
        private bool PassedFilters;

        private FilterCollection<T> FilterCollection;

        public override bool HasValue { get { return Get() != null; } }
        public override bool IsList { get { return false; } }
        public override int NumItems { get { if (Get() != null) { return 1; } return 0; } }

        public RelatedNonEntity()
            : this(null, null, null)
        {
        }
        public RelatedNonEntity(string name = null, string helpInfo = null, string variableName = null)
            : base(name, helpInfo)
        {
            // Always mandatory, and disabling the toggle keeps it that way.
            IsMandatory = true;
            DisableMandatoryToggle();
            SetVariableName(variableName);
            AddFixedChild(FilterCollection = new FilterCollection<T>());
        }

        public override bool Match()
        {
            if (!IsFiltered)
            {
                IsFiltered = true;
                // Only the filter collection decides; there is no additional subclass check here,
                // unlike RelatedEntity.
                PassedFilters = FilterCollection.PassesFilters(Value);
                return PassedFilters;
            }
            return false;
        }

        public override void ResetValidMatches()
        {
            IsFiltered = false;
            PassedFilters = false;
        }

        public override void Reset()
        {
            ResetValidMatches();
            Value = null;
        }

        public override T Get()
        {
            // make sure we're calling get where it's legal
            Story.Context.EnsureCanGet();
            if (!IsFiltered)
            {
                Match();
            }
            // A value that failed the filters is hidden as null, though Value itself still holds
            // it.
            if (PassedFilters)
            {
                return Value;
            }
            return null;
        }

        /// <summary>
        /// Left empty, so the value is never added to update or text parameters; the description
        /// scripts below likewise return null.
        /// </summary>
        public override void Populate(EventUpdate update)
        {
        }

        public override void Populate(Dictionary<string, object> parameterDictionary)
        {
        }

        public override string GetDescriptionScript()
        {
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
    }
}
