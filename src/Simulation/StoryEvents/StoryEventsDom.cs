/*
 * Owns the game's story event lists, one per storylet type and subject, plus config bundles and
 * custom events, and keeps them in step with the creator pack library. Awake builds each list and
 * registers it through Add, then loads them all in one pass; after that, Add loads a late list at
 * once. Reload refreshes the library first, rebuilds every registered list from it, and then
 * raises ModsReloadedInternal. Other code reaches a list through the typed properties or through
 * Get<T>.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Events;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomActions;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomEvents;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Names;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using log4net;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents
{
    [After(typeof(TraitDom))] 
    class StoryEventsDom : Domain
    {
        private static ILog Log = LogManager.GetLogger(typeof(StoryEventsDom));

        /// <summary>
        /// Holds every Storylet from the library; it is registered first, so Get&lt;T&gt; returns
        /// it for any T it satisfies, including IStoryEventsList itself.
        /// </summary>
        public StoryEventsList<Storylet> AllStoryEvents { get; private set; }

        public StoryEventsList<StoryEventRelatedToCharacter, Character> CharacterEvents { get; private set; }
        public StoryEventsList<ThrottledStoryEventRelatedToCharacter, Character> ThrottledCharacterEvents { get; private set; }

        public StoryEventsList<StoryEventRelatedToHouse, House> HouseEvents { get; private set; }
        public StoryEventsList<ThrottledStoryEventRelatedToHouse, House> ThrottledHouseEvents { get; private set; }

        public StoryEventsList<StoryEventRelatedToStarSystem, StarSystem> StarSystemEvents { get; private set; }
        public StoryEventsList<ThrottledStoryEventRelatedToStarSystem, StarSystem> ThrottledStarSystemEvents { get; private set; }

        public StoryEventsList<StoryEventRelatedToFaction, Faction> FactionEvents { get; private set; }
        public StoryEventsList<ThrottledStoryEventRelatedToFaction, Faction> ThrottledFactionEvents { get; private set; }

        public StoryEventsList<StoryEventRelatedToLeague, League> LeagueEvents { get; private set; }
        public StoryEventsList<ThrottledStoryEventRelatedToLeague, League> ThrottledLeagueEvents { get; private set; }

        public StoryEventsList<StoryEventRelatedToPlayerCharacter, Character> PlayerEvents { get; private set; }

        public StoryEventsList<StoryEventAsPlayerAction> PlayerActionEvents { get; private set; }
        public StoryEventsList<StoryEventAsPlayerActionOnCharacter> PlayerActionOnCharacterEvents { get; private set; }
        public StoryEventsList<StoryEventAsPlayerActionOnHouse> PlayerActionOnHouseEvents { get; private set; }
        public StoryEventsList<StoryEventAsPlayerActionOnStarSystem> PlayerActionOnStarSystemEvents { get; private set; }

        public ConfigBundleList ConfigBundles { get; private set; }

        public INamesRepository NamesRepository { get; private set; }

        /// <summary>
        /// Raised after Reload has rebuilt every list.
        /// </summary>
        public event System.Action ModsReloadedInternal;

        public CustomEvents CustomEvents { get; private set; }

        /// <summary>
        /// Every list registered through Add, in registration order; ReloadInternal and
        /// Get&lt;T&gt; both walk it in that order. NamesRepository is not in it, so reloads do not
        /// touch it.
        /// </summary>
        private List<IStoryEventsList> ListOfEventLists = new List<IStoryEventsList>();

        /// <summary>
        /// False while Awake is registering lists, so Add defers their loading to the single
        /// ReloadInternal pass; set true only after that pass.
        /// </summary>
        private bool IsAwakened;

        public override void Awake()
        {
            // Each assignment stores the list in its property and registers it in the same step,
            // so the property and ListOfEventLists refer to the same instance.
            Add(AllStoryEvents = new StoryEventsList<Storylet>(Game));
            Add(CharacterEvents = new StoryEventsList<StoryEventRelatedToCharacter, Character>(Game));
            Add(ThrottledCharacterEvents = new StoryEventsList<ThrottledStoryEventRelatedToCharacter, Character>(Game));
            Add(HouseEvents = new StoryEventsList<StoryEventRelatedToHouse, House>(Game));
            Add(ThrottledHouseEvents = new StoryEventsList<ThrottledStoryEventRelatedToHouse, House>(Game));
            Add(StarSystemEvents = new StoryEventsList<StoryEventRelatedToStarSystem, StarSystem>(Game));
            Add(ThrottledStarSystemEvents = new StoryEventsList<ThrottledStoryEventRelatedToStarSystem, StarSystem>(Game));
            Add(FactionEvents = new StoryEventsList<StoryEventRelatedToFaction, Faction>(Game));
            Add(ThrottledFactionEvents = new StoryEventsList<ThrottledStoryEventRelatedToFaction, Faction>(Game));
            Add(LeagueEvents = new StoryEventsList<StoryEventRelatedToLeague, League>(Game));
            Add(ThrottledLeagueEvents = new StoryEventsList<ThrottledStoryEventRelatedToLeague, League>(Game));
            Add(PlayerEvents = new StoryEventsList<StoryEventRelatedToPlayerCharacter, Character>(Game));
            Add(PlayerActionEvents = new StoryEventsList<StoryEventAsPlayerAction>(Game));
            Add(PlayerActionOnCharacterEvents = new StoryEventsList<StoryEventAsPlayerActionOnCharacter>(Game));
            Add(PlayerActionOnHouseEvents = new StoryEventsList<StoryEventAsPlayerActionOnHouse>(Game));
            Add(PlayerActionOnStarSystemEvents = new StoryEventsList<StoryEventAsPlayerActionOnStarSystem>(Game));
            Add(ConfigBundles = new ConfigBundleList(Game));
            NamesRepository = new NamesRepository(this);
            Add(CustomEvents = new CustomEvents(Game));
            AddPlayerActionFactory(new CustomPlayerActionFactory(Game));

            // Loads every list registered above, in registration order, before IsAwakened lets
            // later Adds load themselves.
            ReloadInternal();

            IsAwakened = true;
        }

        public void Reload()
        {
            // The library is reloaded first because each list's Reload reads its storylets from
            // Main.CreatorPackLibrary; reversing these steps would rebuild the lists from stale
            // content.
            Main.CreatorPackLibrary.ForceReload();
            Game.ParsingManager.OnCreatorPackLibraryReloaded();
            ReloadInternal();
            // Handlers run only after all lists are rebuilt, so they see the new content; with no
            // subscribers the event is skipped.
            if (ModsReloadedInternal != null)
            {
                ModsReloadedInternal();
            }
        }

        private void ReloadInternal()
        {
            for (int i = 0; i < ListOfEventLists.Count; i++)
            {
                ListOfEventLists[i].Reload();
            }
        }

        public void Add(IStoryEventsList eventsList)
        {
            ListOfEventLists.Add(eventsList);
            // A list added after Awake is loaded at once so it is not left empty; one added during
            // Awake waits for ReloadInternal.
            if (IsAwakened)
            {
                eventsList.Reload();
            }
        }

        /// <summary>
        /// True when a config bundle holds an <see cref="IgnoreCreatableElement"/> with this name.
        /// </summary>
        public bool IsIgnored(string createableName)
        {
            // The using block disposes the collection from ConfigBundles even when the loop
            // returns early. The comparison is an ordinal, case-sensitive string match, so "Foo"
            // does not match "foo".
            using (var ignoreElements = ConfigBundles.Get<IgnoreCreatableElement>())
            {
                for (int i = 0; i < ignoreElements.Count; i++)
                {
                    if (ignoreElements[i].CreateableName == createableName)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public T Get<T>() where T : class, IStoryEventsList
        {
            // Returns the first registered list assignable to T, or null. Because the
            // two-parameter lists derive from StoryEventsList<TEvent>, asking for
            // StoryEventsList<StoryEventRelatedToCharacter> returns CharacterEvents.
            for (int i = 0; i < ListOfEventLists.Count; i++)
            {
                var requestedlist = ListOfEventLists[i] as T;
                if (requestedlist != null)
                {
                    return requestedlist;
                }
            }

            return null;
        }
    }
}
