/*
 * Keeps track of which characters know of which others, and of which star systems and factions the
 * player can see. Character awareness is stored as a CharacterRelationship on the observer.
 * EnsureAwarenessOf(Character, Character) is the one place that creates these relationships, and
 * every collection overload funnels into it. The player's visible systems and factions are kept in
 * Game.Galaxy.Player sets, and an event is published only when an entry is new.
 * EnsureCorrectVisibility rebuilds all derived awareness after a new game or a load. The
 * HandleEvent methods and the internal change hooks make targeted updates as the galaxy changes.
 * Start, NewGameGenerated and GameLoaded all rely on Awake having filled the domain fields first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Initialisation;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Simulation.Visibility;
using Telmetra.StarDynasties.Engine.Simulation.Visibility.Rules;
using log4net;

namespace Telmetra.StarDynasties.Engine
{
    /// <summary>
    /// Subscribes to three entity events, and each has a matching HandleEvent overload below. Every
    /// rule the domain applies is additive: it only creates awareness and never removes it.
    /// </summary>
    [After(typeof(CoreDom))]
    [After(typeof(MapDom))]
    [After(typeof(ProximityDom))]
    [After(typeof(InitialisationDom))]
    [After(typeof(WarDom))]
    [After(typeof(PoliticsDom))]
    class VisibilityDom: Domain, IEntityEventSubscriber<SystemFactionChangedEventArgs>, IEntityEventSubscriber<NearbySystemsOfFactionChangedEventArgs>, IEntityEventSubscriber<NearbyFactionsOfFactionChangedEventArgs>
    {
        /// <summary>
        /// Used only for the debug message written when the player character gains a new
        /// relationship.
        /// </summary>
        private static ILog Log = LogManager.GetLogger(typeof(VisibilityDom));

        /// <summary>
        /// Static readonly, so these values are read from Parameters once, when the class is first
        /// initialised, and later changes to Parameters are not picked up.
        /// </summary>
        private static readonly float NotableUpdateThreshold = Parameters.GetFloat("Event.NotableThreshold");
        private static readonly float MajorUpdateThreshold = Parameters.GetFloat("Event.MajorThreshold");

        private static readonly float ContactApprovalForPropagation = Parameters.GetFloat("Visibility.ContactApprovalForPropagation");

        /// <summary>
        /// References to sibling domains, all assigned in Awake; any method called before Awake
        /// would find them null.
        /// </summary>
        ProximityDom Proximity;
        OpinionDom OpinionMgr;
        RelationshipsDom Relationships;
        KinshipDom Kinship;
        EmotionDom Emotion;
        WarDom Wars;
        PoliticsDom Politics;
        CoreDom CoreDom;

        /// <summary>
        /// Published for every newly created relationship, right after the observer's own
        /// per-character CharacterVisibilityEvent, using the same args instance.
        /// </summary>
        public CharacterVisibilityEvent CharacterVisibilityEvent { get; private set; }
        /// <summary>
        /// Published only when a system is newly added to the player's visible set, never for one
        /// already present.
        /// </summary>
        public PlayerVisibilityOfSystemEvent PlayerVisibilityOfSystemEvent { get; private set; }
        public PlayerVisibilityOfFactionEvent PlayerVisibilityOfFactionEvent { get; private set; }

        /// <summary>
        /// Rules run in list order at the end of EnsureCorrectVisibility. Rules passed to AddRule
        /// come after the built-in ones and take effect at the next full sweep.
        /// </summary>
        private List<VisibilityRule> VisibilityRuleList = new List<VisibilityRule>();
        public IEnumerable<VisibilityRule> VisibilityRules { get { return VisibilityRuleList; } }

        /// <summary>
        /// Runs the full sweep first, then gives each enabled character awareness of its normal or
        /// close kin. This kin pass is not repeated in GameLoaded.
        /// </summary>
        public override void NewGameGenerated()
        {
            EnsureCorrectVisibility();

            // Initialise awareness of all directly known characters for every character.
            var characterList = Game.Galaxy.CharacterList;
            for (int i = 0; i < characterList.Count; i++) {
                // Disabled characters are skipped as observers, and disabled kin are skipped as
                // targets.
                if (characterList[i].IsEnabled)
                    foreach (var targetCharacter in Kinship.GetAllNormalOrCloseKin(characterList[i])) {
                        if (targetCharacter.IsEnabled)
                            EnsureAwarenessOf(characterList[i], targetCharacter);
                    }
            }
        }
        /// <summary>
        /// Only the sweep runs after a load; the kin pass from NewGameGenerated does not.
        /// </summary>
        public override void GameLoaded()
        {
            base.GameLoaded();
            EnsureCorrectVisibility();
        }

        /// <summary>
        /// Resolves the sibling domains, creates the three events and registers the parser
        /// delegate, the integrity checker and the built-in rules, in that order.
        /// </summary>
        public override void Awake()
        {
            // Internal references.
            Proximity = Game.Domains.Get<ProximityDom>();
            Relationships = Game.Domains.Get<RelationshipsDom>();
            OpinionMgr = Game.Domains.Get<OpinionDom>();
            Kinship = Game.Domains.Get<KinshipDom>();
            Emotion = Game.Domains.Get<EmotionDom>();
            Wars = Game.Domains.Get<WarDom>();
            Politics = Game.Domains.Get<PoliticsDom>();
            CoreDom = Game.Domains.Get<CoreDom>();

            // The delegate returns the strings "T" or "F"; a null character yields "F".
            Game.ParsingManager.AddDelegate("isVisible", new Func<Character, string>(c => c != null && c.IsVisible() ? "T" : "F"));

            CharacterVisibilityEvent = new CharacterVisibilityEvent();
            PlayerVisibilityOfSystemEvent = new PlayerVisibilityOfSystemEvent();
            PlayerVisibilityOfFactionEvent = new PlayerVisibilityOfFactionEvent();

            Game.IntegrityChecker.AddIntegrityChecker(new VisibilityIntegrityChecker(Game));

            // Registration order sets the order in which EnsureCorrect runs for each rule.
            VisibilityRuleList.Add(new HeadsAwareOfHeadsOnNearbySystems(Game));

            VisibilityRuleList.Add(new HeadsAwareOfTheirArchons(Game));

            VisibilityRuleList.Add(new LeadersAwareOfOtherLeadersInLeague(Game));
            VisibilityRuleList.Add(new LeadersAwareOfArchonsNearbyToFaction(Game));
            VisibilityRuleList.Add(new LeadersAwareOfArchonsNearbyToLeague(Game));
            VisibilityRuleList.Add(new LeadersAwareOfLeagueEnemyLeaders(Game));

            VisibilityRuleList.Add(new ArchonsAwareOfLeadersNearbyToLeague(Game));
            VisibilityRuleList.Add(new ArchonsAwareOfRulersInLeague(Game));

            VisibilityRuleList.Add(new PlayerAwareOfLeagueSystems(Game));
            VisibilityRuleList.Add(new PlayerAwareOfSystemsNearbyToLeague(Game));

            VisibilityRuleList.Add(new PlayerAwareOfOwnFaction(Game));
            VisibilityRuleList.Add(new PlayerAwareOfFactionsWithKnownLeaders(Game));
            VisibilityRuleList.Add(new PlayerAwareOfFactionsNearbyToNearbyFactions(Game));
            VisibilityRuleList.Add(new PlayerAwareOfFactionsInLeaguesNearbyToFaction(Game));
            VisibilityRuleList.Add(new PlayerAwareOfFactionsInLeaguesNearbyToLeague(Game));
        }

        /// <summary>
        /// Subscriptions begin here, so faction or proximity changes raised before Start are not
        /// handled by this domain.
        /// </summary>
        public override void Start()
        {
            CoreDom.EdgeChanges.SystemFactionChangedEvent.Subscribe(this);
            Proximity.NearbySystemsOfFactionChangedEvent.Subscribe(this);
            Proximity.NearbyFactionsOfFactionChangedEvent.Subscribe(this);
        }

        /// <summary>
        /// Appends without checking for duplicates, so a rule added twice runs twice in each sweep.
        /// </summary>
        public void AddRule(VisibilityRule rule)
        {
            VisibilityRuleList.Add(rule);
        }

        /// <summary>
        /// Counts only relationships whose target is a head and collects that target's house. The
        /// HashSet removes duplicates when several known heads share a house.
        /// </summary>
        internal IEnumerable<House> GetHousesKnownBy(Character character)
        {
            var housesKnown = new HashSet<House>();
            foreach (var relationship in character.RelationshipList) {
                if (relationship.TargetCharacter.IsHead()) {
                    housesKnown.Add(relationship.TargetCharacter.House);
                }
            }

            return housesKnown;
        }

        /// <summary>
        /// Collects the faction of every related character, skipping targets whose GetFaction
        /// returns null, and removes duplicates.
        /// </summary>
        internal IEnumerable<Faction> GetFactionsKnownBy(Character character)
        {
            var factionsKnown = new HashSet<Faction>();
            foreach (var relationship in character.RelationshipList) {
                Faction faction = relationship.TargetCharacter.GetFaction();
                if (faction != null)
                    factionsKnown.Add(faction);
            }

            return factionsKnown;
        }

        /// <summary>
        /// Fills the caller's list without clearing it first, and skips leagues already present.
        /// Each Contains is a linear scan, so cost grows with list length times relationship count.
        /// </summary>
        internal void GetLeaguesKnownBy(Character character, List<League> leagueList)
        {
            foreach (var relationship in character.RelationshipList) {
                League league = relationship.TargetCharacter.GetLeague();
                if (!leagueList.Contains(league))
                    leagueList.Add(league);
            }
        }

        /// <summary>
        /// Lazy: the awareness filter is re-evaluated every time the result is enumerated, so the
        /// result reflects relationships as they are at that moment.
        /// </summary>
        internal IEnumerable<Faction> GetFactionsWithKnownCurrentLeader(Character character)
        {
            return GetFactionsKnownBy(character).Where(f => character.IsAwareOf(f.GetCurrentLeader()));
        }

        /// <summary>
        /// Stops at the first target the character is aware of; an empty sequence gives false.
        /// </summary>
        public bool IsAwareOfAny(Character character, IEnumerable<Character> targetCharacters)
        {
            foreach (var targetCharacter in targetCharacters) {
                if (character.IsAwareOf(targetCharacter))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Visibility of an opinion depends on its current intensity for the affected character,
        /// which is calculated here and judged by EmotionDom.
        /// </summary>
        internal bool IsVisible(Opinion opinion, Character effectedCharacter)
        {
            return Emotion.IsVisibleToPlayer(effectedCharacter, OpinionMgr.CalculateCurrentIntensity(opinion, effectedCharacter));
        }

        /// <summary>
        /// Character visibility always means the player character's awareness, and is false while
        /// there is no player character.
        /// </summary>
        public bool IsVisible(Character character)
        {
            return Game.PlayerCharacter != null && Game.PlayerCharacter.IsAwareOf(character);
        }

        /// <summary>
        /// Chooses the overload by runtime type, testing Character first. Any other entity type
        /// gives false.
        /// </summary>
        public bool IsVisible(Entity entity)
        {
            var c = entity as Character;
            if (c != null)
                return IsVisible(c);
            var h = entity as House;
            if (h != null)
                return IsVisible(h);
            var s = entity as StarSystem;
            if (s != null)
                return IsVisible(s);
            var f = entity as Faction;
            if (f != null)
                return IsVisible(f);
            var l = entity as League;
            if (l != null)
                return IsVisible(l);
            return false;
        }

        /// <summary>
        /// A house is visible if the player knows either its legal head or its acting head.
        /// </summary>
        public bool IsVisible(House house)
        {
            return IsVisible(house.LegalHead) || IsVisible(house.GetActingHead());
        }

        /// <summary>
        /// Unlike the character checks, this reads the player's visible-system set, which is filled
        /// by EnsureAwarenessOf(StarSystem).
        /// </summary>
        public bool IsVisible(StarSystem starSystem)
        {
            if (Game.PlayerCharacter == null)
                return false;

            return Game.Galaxy.Player.IsVisible(starSystem);
        }

        public bool IsVisible(Faction faction)
        {
            // Reads the player's visible-faction set, which is filled by
            // EnsureAwarenessOf(Faction).
            return Game.Galaxy.Player.IsVisible(faction);
        }

        /// <summary>
        /// A league is visible through its master faction; a league without one is never visible.
        /// </summary>
        internal bool IsVisible(League league)
        {
            return league.MasterFaction != null && IsVisible(league.MasterFaction);
        }

        /// <summary>
        /// An observer counts as seeing the faction if it knows either its legal leader or its
        /// acting leader.
        /// </summary>
        public bool IsVisibleTo(Faction faction, Character observer)
        {
            return observer.IsAwareOf(faction.GetLegalLeader()) || observer.IsAwareOf(faction.GetActingLeader());
        }

        /// <summary>
        /// An empty sequence gives false, and the loop stops at the first visible character.
        /// </summary>
        public bool AreAnyVisible(IEnumerable<Character> characters)
        {
            foreach (var character in characters) {
                if (character.IsVisible())
                    return true;
            }
            return false;
        }
        /// <summary>
        /// A null or empty sequence gives true, because All is vacuously true on an empty sequence.
        /// </summary>
        public bool AreAllVisible(IEnumerable<Character> characters)
        {
            return characters == null || characters.All(c => c.IsVisible());
        }

        /// <summary>
        /// The checks run in a fixed order. Being shown additionally to the player wins outright. A
        /// hidden update unrelated to the player character is rejected next. Otherwise the update
        /// is visible if any related character is. For example, a hidden update related to the
        /// player character falls through to the character check.
        /// </summary>
        internal bool IsVisible(EventUpdate updateNode)
        {
            if (updateNode.IsShownAdditionallyToPlayerCharacter())
                return true;
            if (updateNode.IsHidden && !updateNode.IsRelatedToPC())
                return false;
            var relatedCharacterList = updateNode.RelatedCharacterByMinImportanceList;

            for (int i = 0; i < relatedCharacterList.Count; i++) {
                if (IsVisible(relatedCharacterList[i].Character))
                    return true;
            }
            return false;
        }

        public void GetVisibleSystems(IList<StarSystem> systemList)
        {
            Game.Galaxy.Player.GetVisibleSystems(systemList);
        }

        public void GetVisibleFactions(List<Faction> factionList)
        {
            Game.Galaxy.Player.GetVisibleFactions(factionList);
        }

        #region Awareness methods
        /// <summary>
        /// Does nothing for null arguments, for a disabled observer, or when the relationship
        /// already exists; a repeat call therefore publishes no event. The target's enabled state
        /// is not checked here. The relationship is added before anything else, so the recursion
        /// into children cannot loop back onto the same pair.
        /// </summary>
        internal void EnsureAwarenessOf(Character character, Character targetCharacter)
        {
            if (character != null && targetCharacter != null && character.IsEnabled && !character.IsAwareOf(targetCharacter)) {
                var relationship = new CharacterRelationship(character, targetCharacter);
                character.AddRelationship(targetCharacter, relationship);
                if (Log.IsDebugEnabled && character.IsPlayerCharacter())
                    Log.Debug("Player character (" + character.ToString() + ") has become aware of " + targetCharacter.ToString());
                // Called before either event is published.
                Kinship.SetDistancesOnCreate(relationship);

                var visibilityEventArgs = new CharacterVisibilityEventArgs(relationship);
                character.Get<CharacterVisibilityEvent>().Publish(visibilityEventArgs);
                CharacterVisibilityEvent.Publish(visibilityEventArgs);

                // When a head learns of a legal character, it also learns of that character's
                // children. Each child goes through this same method, so the chain continues to
                // grandchildren only through legal children.
                if (targetCharacter.IsLegal() && character.IsHead())
                    EnsureAwarenessOf(character, targetCharacter.ChildList);

                // Once the player knows a new character, that character's home system may become
                // visible if the character rules.
                if (character.IsPlayerCharacter())
                    EnsurePlayerVisibilityOfRuledSystem(targetCharacter);
            }
        }
        /// <summary>
        /// Each null target is rejected by the single-pair overload.
        /// </summary>
        internal void EnsureAwarenessOf(Character character, IEnumerable<Character> targetCharacters)
        {
            if (targetCharacters != null) {
                foreach (var targetCharacter in targetCharacters) {
                    EnsureAwarenessOf(character, targetCharacter);
                }
            }
        }
        /// <summary>
        /// For arguments typed as lists, C# overload resolution prefers this IList overload over
        /// the IEnumerable one, giving an index loop.
        /// </summary>
        internal void EnsureAwarenessOf(Character character, IList<Character> targetCharacterList)
        {
            if (character != null && targetCharacterList != null) {
                for (int i = 0; i < targetCharacterList.Count; i++)
                    EnsureAwarenessOf(character, targetCharacterList[i]);
            }
        }

        /// <summary>
        /// Many observers, one target. Each null observer is rejected by the single-pair overload.
        /// </summary>
        internal void EnsureAwarenessOf(IEnumerable<Character> characters, Character targetCharacter)
        {
            if (characters != null) {
                foreach (var character in characters) {
                    EnsureAwarenessOf(character, targetCharacter);
                }
            }
        }
        internal void EnsureAwarenessOf(IList<Character> characterList, Character targetCharacter)
        {
            if (characterList != null && targetCharacter != null) {
                for (int i = 0; i < characterList.Count; i++)
                    EnsureAwarenessOf(characterList[i], targetCharacter);
            }
        }

        /// <summary>
        /// Every observer against every target: the cost is observers times targets, each with an
        /// awareness lookup.
        /// </summary>
        internal void EnsureAwarenessOf(IEnumerable<Character> characters, IEnumerable<Character> targetCharacters)
        {
            if (characters != null) {
                foreach (var character in characters) {
                    EnsureAwarenessOf(character, targetCharacters);
                }
            }
        }
        internal void EnsureAwarenessOf(IList<Character> characterList, IList<Character> targetCharacterList)
        {
            if (characterList != null && targetCharacterList != null) {
                for (int i = 0; i < characterList.Count; i++)
                    EnsureAwarenessOf(characterList[i], targetCharacterList);
            }
        }

        /// <summary>
        /// The two directions are guarded separately, so a disabled character still becomes known
        /// to the other one.
        /// </summary>
        internal void EnsureMutualAwareness(Character character, Character otherCharacter)
        {
            if (character != null && otherCharacter != null) {
                EnsureAwarenessOf(character, otherCharacter);
                EnsureAwarenessOf(otherCharacter, character);
            }
        }

        /// <summary>
        /// Null entries in the collection are handled by the single-pair overload.
        /// </summary>
        internal void EnsureMutualAwareness(Character character, IEnumerable<Character> otherCharacters)
        {
            if (character != null) {
                foreach (var otherCharacter in otherCharacters) {
                    EnsureMutualAwareness(character, otherCharacter);
                }
            }
        }
        internal void EnsureMutualAwareness(Character character, IList<Character> otherCharacterList)
        {
            if (character != null) {
                for (int i = 0; i < otherCharacterList.Count; i++)
                    EnsureMutualAwareness(character, otherCharacterList[i]);
            }
        }

        /// <summary>
        /// Mirror of the overload above, with the many side first; the pair overload does both
        /// directions anyway.
        /// </summary>
        internal void EnsureMutualAwareness(IEnumerable<Character> characters, Character otherCharacter)
        {
            if (otherCharacter != null) {
                foreach (var character in characters) {
                    EnsureMutualAwareness(character, otherCharacter);
                }
            }
        }
        internal void EnsureMutualAwareness(IList<Character> characterList, Character otherCharacter)
        {
            if (otherCharacter != null) {
                for (int i = 0; i < characterList.Count; i++)
                    EnsureMutualAwareness(characterList[i], otherCharacter);
            }
        }


        /// <summary>
        /// Passing the same collection on both sides, as the sweep does, visits each unordered pair
        /// twice; the second visit finds the relationships already in place.
        /// </summary>
        internal void EnsureMutualAwareness(IEnumerable<Character> characters, IEnumerable<Character> otherCharacters)
        {
            foreach (var character in characters) {
                EnsureMutualAwareness(character, otherCharacters);
            }
        }
        internal void EnsureMutualAwareness(IList<Character> characterList, IList<Character> otherCharacterList)
        {
            for (int i = 0; i < characterList.Count; i++)
                EnsureMutualAwareness(characterList[i], otherCharacterList);
        }

        /// <summary>
        /// The player learns only the legal head, not the acting head.
        /// </summary>
        internal void EnsureAwarenessOf(House house)
        {
            if (Game.PlayerCharacter != null && house.LegalHead != null)
                EnsureAwarenessOf(Game.PlayerCharacter, house.LegalHead);
        }

        /// <summary>
        /// A null archon is rejected by the single-pair overload.
        /// </summary>
        internal void EnsureAwarenessOf(League league)
        {
            if (Game.PlayerCharacter != null) {
                Character archon = league.GetLegalArchon();
                EnsureAwarenessOf(Game.PlayerCharacter, archon);
            }
        }

        /// <summary>
        /// Returns true only when the faction was newly added to the player's set. The args are
        /// disposed as soon as Publish returns, so handlers must not keep a reference to them.
        /// </summary>
        internal bool EnsureAwarenessOf(Faction faction)
        {
            bool modified = Game.Galaxy.Player.AddVisibleFaction(faction);
            if (modified) {
                using (var args = PlayerVisibilityOfFactionEventArgs.Get(faction))
                    PlayerVisibilityOfFactionEvent.Publish(args);
            }

            return modified;
        }

        internal void EnsureAwarenessOf(IEnumerable<Faction> factions)
        {
            foreach (var faction in factions) {
                EnsureAwarenessOf(faction);
            }
        }
        internal void EnsureAwarenessOf(IList<Faction> factionList)
        {
            for (int i = 0; i < factionList.Count; i++)
                EnsureAwarenessOf(factionList[i]);
        }
        /// <summary>
        /// Same pattern as for factions: an event is published only on first addition, and the
        /// pooled args are disposed right after publishing.
        /// </summary>
        internal bool EnsureAwarenessOf(StarSystem starSystem)
        {
            var modified = Game.Galaxy.Player.AddVisibleSystem(starSystem);

            if (modified) {
                using (var args = PlayerVisibilityOfSystemEventArgs.Get(starSystem))
                    PlayerVisibilityOfSystemEvent.Publish(args);
            }

            return modified;
        }
        internal void EnsureAwarenessOf(IEnumerable<StarSystem> starSystems)
        {
            foreach (var starSystem in starSystems) {
                EnsureAwarenessOf(starSystem);
            }
        }
        internal void EnsureAwarenessOf(IList<StarSystem> starSystemList)
        {
            for (int i = 0; i < starSystemList.Count; i++)
                EnsureAwarenessOf(starSystemList[i]);
        }

        /// <summary>
        /// Reveals the home system of the character's house only when the player already knows the
        /// character and the character is a ruler.
        /// </summary>
        internal void EnsurePlayerVisibilityOfRuledSystem(Character possiblyRulerCharacter)
        {
            if (possiblyRulerCharacter.IsVisible() && possiblyRulerCharacter.IsRuler())
                EnsureAwarenessOf(possiblyRulerCharacter.House.HomeSystem);
        }
        internal void EnsurePlayerVisibilityOfRuledSystem(IEnumerable<Character> possiblyRulerCharacters)
        {
            foreach (var possiblyRulerCharacter in possiblyRulerCharacters) {
                EnsurePlayerVisibilityOfRuledSystem(possiblyRulerCharacter);
            }
        }

        /// <summary>
        /// Two passes: the systems near the player faction, then every system of each nearby
        /// faction. Both are no-ops without a player character or player faction.
        /// </summary>
        internal void EnsureCorrectPlayerFactionSystemVisibility()
        {
            // Reads the player faction again in each pass; each pass is skipped when it is null.
            if (Game.PlayerCharacter != null) {
                // All systems in the player factions nearby systems must be known.
                var playerFaction = Game.PlayerCharacter.GetFaction();
                if (playerFaction != null)
                    EnsureAwarenessOf(playerFaction.Get<FactionProximity>().NearbySystemList);
            }

            if (Game.PlayerCharacter != null) {
                // All systems in the player factions nearby factions must be visible.
                var playerFaction = Game.PlayerCharacter.GetFaction();
                if (playerFaction != null)
                    EnsureAwarenessOf(playerFaction.Get<FactionProximity>().NearbyFactionList.SelectMany(f => f.SystemList));
            }
        }

        /// <summary>
        /// Full sweep. Every step is an ensure call, so running it again creates no further
        /// relationships and publishes no repeated events from the code here. The order is houses,
        /// populated systems, factions, leagues, then the player, with the rules last so they see
        /// everything created before them.
        /// </summary>
        internal void EnsureCorrectVisibility()
        {
            var houseList = Game.Galaxy.HouseList;
            for (int i = 0; i < houseList.Count; i++)
            {
                var house = houseList[i];
                if (house.IsEnabled)
                {
                    // When the acting head and the legal head are the same person, the second call
                    // finds every relationship already present.
                    EnsureMutualAwareness(house.LegalHead, house.LivingMemberList);
                    EnsureMutualAwareness(house.GetActingHead(), house.LivingMemberList);
                }
            }

            // All characters in the system are aware of each other, as are the heads of its resident houses.
            foreach (StarSystem system in Game.Galaxy.AllStarSystemList.Where(s => s.IsPopulated())) {
                // Pairing the located list with itself makes every character in the system aware
                // of every other.
                EnsureMutualAwareness(system.LocatedCharacterList, system.LocatedCharacterList);

                // Pooled lists are disposed at the end of each using block, so none of them may be
                // kept past their block.
                using (var heads = PooledList<Character>.Get(64)) {
                    system.ResidentHouseList.AppendHeads(heads);
                    EnsureMutualAwareness(heads, heads);
                }
            }

            // All heads in the faction are aware of its leaders.
            var factionList = Game.Galaxy.FactionList;
            foreach(Faction faction in factionList) {
                if (faction.IsEnabled) {
                    // One-way only: heads learn of the leaders, but the leaders are not made aware
                    // of every head here.
                    using (var leaders = PooledList<Character>.Get(2048)) {
                        faction.AppendHeads(leaders);
                        EnsureAwarenessOf(leaders, faction.GetLegalLeader());
                        EnsureAwarenessOf(leaders, faction.GetActingLeader());
                    }

                    // All rulers are aware of each other and of the leaders of factions they are at war with; ruling house heads know the leaders of nearby factions.
                    using (PooledList<Character> rulerList = PooledList<Character>.Get(64)) {
                        faction.AppendRulers(rulerList);
                        EnsureMutualAwareness(rulerList, rulerList);

                        // Heads of the ruling houses learn the leaders of every faction near this
                        // one.
                        EnsureAwarenessOf(faction.GetRulingHouses().SelectMany(h => h.HeadList), faction.Get<FactionProximity>().NearbyFactionList.SelectMany(f => f.LeaderList));

                        using (var atWarWithList = PooledList<Faction>.Get(157)) {
                            using (var atWarWithLeadersList = PooledList<Character>.Get(314)) {
                                // The factions at war are copied into a pooled list so that
                                // AppendLeaders can collect all their leaders into a second pooled
                                // list.
                                atWarWithList.AddRange(Wars.GetFactionsConsideredAtWarWith(faction));

                                atWarWithList.AppendLeaders(atWarWithLeadersList);
                                EnsureAwarenessOf(rulerList, atWarWithLeadersList);
                            }
                        }
                    }
                    
                    // The leaders of this faction must have awareness of the rulers of nearby systems.
                    EnsureAwarenessOf(faction.LeaderList, faction.Get<FactionProximity>().NearbySystemList.SelectMany(s => s.RulerList));
                }
            }

            // All heads in the league are aware of its archons.
            var leagueList = Game.Galaxy.LeagueList;
            foreach (League league in leagueList) {
                if (league.IsEnabled) {
                    using (var heads = PooledList<Character>.Get(20096)) {
                        league.AppendHeads(heads);
                        // Heads learn of both the legal and the acting archon; the archons are not
                        // made aware of the heads.
                        EnsureAwarenessOf(heads, league.GetLegalArchon());
                        EnsureAwarenessOf(heads, league.GetActingArchon());
                    }
                }
            }

            if (Game.PlayerCharacter != null) {
                // Player is aware of the home systems of known rulers and of the systems near the player faction.
                var playerRelationships = Game.PlayerCharacter.RelationshipList;
                for (int i = 0; i < playerRelationships.Count; i++) {
                    // Every ruler the player knows exposes that ruler's home system.
                    if (playerRelationships[i].TargetCharacter.IsRuler())
                        EnsureAwarenessOf(playerRelationships[i].TargetCharacter.GetHomeSystem());
                }
                EnsureCorrectPlayerFactionSystemVisibility();
            }

            // Rules run after the built-in steps so that they can depend on the awareness those
            // steps created.
            foreach (VisibilityRule rule in VisibilityRuleList) {
                rule.EnsureCorrect();
            }
        }

        /// <summary>
        /// A character joining a house is made mutually aware with both its legal head and its
        /// acting head.
        /// </summary>
        internal void CharacterHouseChanged(Character character, House house)
        {
            EnsureMutualAwareness(character, house.LegalHead);
            EnsureMutualAwareness(character, house.GetActingHead());
        }

        /// <summary>
        /// Only living characters at the destination take part; the character's previous location
        /// is not touched.
        /// </summary>
        internal void CharacterLocationChanged(Character character, StarSystem targetLocation)
        {
            EnsureMutualAwareness(character, targetLocation.LocatedCharacterList.Where(c => c.IsAlive()));
        }
        #endregion

        /// <summary>
        /// Does nothing when the system has no new faction. Otherwise it links the system's rulers
        /// with the war enemies of the new faction, with the faction's rulers and with nearby
        /// leaders, then decides whether the player sees the change.
        /// </summary>
        public void HandleEvent(Entity entity, SystemFactionChangedEventArgs eventArgs)
        {
            if (eventArgs.NewFaction != null) {
                using (var atWar = PooledList<Faction>.Get(157)) {
                    using (var leaders = PooledList<Character>.Get(314)) {
                        atWar.AddRange(Wars.GetFactionsConsideredAtWarWith(eventArgs.NewFaction));
                        atWar.AppendLeaders(leaders);

                        // Both the legal and the acting ruler of the system learn the leaders of
                        // every faction the new faction is considered at war with.
                        EnsureAwarenessOf(eventArgs.StarSystem.GetLegalRuler(), leaders);
                        EnsureAwarenessOf(eventArgs.StarSystem.GetActingRuler(), leaders);
                    }
                }

                // GetRulers returns a disposable list, released by the using block.
                using (var rulers = eventArgs.NewFaction.GetRulers()) {
                    EnsureMutualAwareness(eventArgs.StarSystem.RulerList, rulers);
                    EnsureAwarenessOf(rulers, eventArgs.NewFaction.Get<FactionProximity>().NearbyFactionList.SelectMany(f => f.LeaderList));
                }

                // Heads of every house resident in the system learn the new faction's leaders.
                EnsureAwarenessOf(eventArgs.StarSystem.ResidentHouseList.SelectMany(h => h.HeadList), eventArgs.NewFaction.LeaderList);

                // If the player is in the same faction, or in a faction nearby to the faction containing the new system, then the player must have awareness of the system.
                var playerFaction = Game.PlayerCharacter != null ? Game.PlayerCharacter.GetFaction() : null;
                if (playerFaction != null) {
                    // If the system joined the player's own faction, every system of the factions
                    // near it becomes visible. Otherwise only this one system is revealed, and
                    // only if the new faction is near the player faction.
                    if (playerFaction == eventArgs.NewFaction) {
                        // If this system changed factions to the player faction, then all nearby systems must be known to the player.
                        EnsureAwarenessOf(eventArgs.NewFaction.Get<FactionProximity>().NearbyFactionList.SelectMany(f => f.SystemList));
                    } else {
                        if (eventArgs.NewFaction.Get<FactionProximity>().IsNearbyTo(playerFaction)) {
                            EnsureAwarenessOf(eventArgs.StarSystem);
                        }
                    }
                }
            }
        }

        public void HandleEvent(Entity entity, NearbySystemsOfFactionChangedEventArgs eventArgs)
        {
            // Faction leaders must have awareness of the nearby rulers.
            using (var rulers = (PooledList<Character>)eventArgs.NearbySystemList.AppendRulers(null)) {
                EnsureAwarenessOf(eventArgs.Faction.GetLegalLeader(), rulers);
                EnsureAwarenessOf(eventArgs.Faction.GetActingLeader(), rulers);
            }

            // Only the player faction makes its nearby systems visible to the player.
            if (eventArgs.Faction.IsPlayerFaction()) {
                // This faction must now have awareness of these systems.
                EnsureAwarenessOf(eventArgs.NearbySystemList);
            }
        }

        /// <summary>
        /// Links the faction with its new nearby factions in both directions: its rulers learn
        /// their leaders, and their rulers learn its leaders.
        /// </summary>
        public void HandleEvent(Entity entity, NearbyFactionsOfFactionChangedEventArgs eventArgs)
        {
            // Rulers must have awareness of the leaders of nearby factions.
            using (var rulers = eventArgs.Faction.GetRulers()) {
                EnsureAwarenessOf(rulers, eventArgs.NearbyFactions.SelectMany(f => f.LeaderList));
            }

            // Despite its name, this list holds the rulers of the nearby factions, gathered
            // through AppendRulers.
            using (PooledList<Character> leaders = PooledList<Character>.Get(230)) {
                for (int i = 0; i < eventArgs.NearbyFactions.Count; i++)
                    eventArgs.NearbyFactions[i].AppendRulers(leaders);
                EnsureAwarenessOf(leaders, eventArgs.Faction.LeaderList);
            }

            // Unlike the handler for nearby systems, this reveals every system of each nearby
            // faction, not just the nearby ones.
            if (eventArgs.Faction.IsPlayerFaction()) {
                // This faction must now have awareness of these systems.
                for (int i = 0; i < eventArgs.NearbyFactions.Count; i++)
                    EnsureAwarenessOf(eventArgs.NearbyFactions[i].SystemList);
            }
        }

        /// <summary>
        /// The rulers of the new capital learn the rulers of the nearby systems. Rulers of nearby
        /// factions, rulers of factions at war and every faction head in turn learn the capital's
        /// rulers.
        /// </summary>
        internal void FactionCapitalChanged(Faction faction, StarSystem prevSystem, StarSystem capitalSystem)
        {
            // The new rulers must now have awareness of the rulers we are nearby to.
            var nearbySystemList = faction.Get<FactionProximity>().NearbySystemList;
            for (int i = 0; i < nearbySystemList.Count; i++)
                EnsureAwarenessOf(capitalSystem.RulerList, nearbySystemList[i].RulerList);

            var nearbyFactionList = faction.Get<FactionProximity>().NearbyFactionList;
            // The initial capacity is the number of nearby factions times 64; for example, 3
            // nearby factions give a list sized for 192 rulers.
            var averageNumberOfCharactersPerFaction = 32 * 2;
            using (var rulerList = PooledList<Character>.Get(nearbyFactionList.Count * averageNumberOfCharactersPerFaction)) {
                for (int i = 0; i < nearbyFactionList.Count; i++)
                    nearbyFactionList[i].AppendRulers(rulerList);

                EnsureAwarenessOf(rulerList, capitalSystem.RulerList);
            }

            using (var atWarWithList = PooledList<Faction>.Get(157)) {
                atWarWithList.AddRange(Wars.GetFactionsConsideredAtWarWith(faction));
                // The list returned by AppendRulers(null) is cast to PooledList so that it can be
                // disposed when this block ends.
                using (var atWarWithRulerList = (PooledList<Character>)atWarWithList.AppendRulers(null)) {
                    EnsureAwarenessOf(atWarWithRulerList, capitalSystem.GetLegalRuler());
                    EnsureAwarenessOf(atWarWithRulerList, capitalSystem.GetActingRuler());
                }
            }

            // Every head in the faction learns of the capital's legal ruler and its acting ruler.
            using (var factionHeadList = (PooledList<Character>)faction.AppendHeads(null)) {
                EnsureAwarenessOf(factionHeadList, capitalSystem.GetLegalRuler());
                EnsureAwarenessOf(factionHeadList, capitalSystem.GetActingRuler());
            }
        }

        /// <summary>
        /// Does nothing when the system is left without a ruling house. A capital gets the wider
        /// treatment, linking it with nearby systems, nearby factions, war enemies and every
        /// resident head in the faction. Any other system is linked only with nearby leaders, war
        /// enemies and its own faction's rulers.
        /// </summary>
        internal void SystemRulingHouseChanged(StarSystem starSystem, House prevRulingHouse, House rulingHouse)
        {
            if (rulingHouse != null) {
                if (starSystem.IsCapitalSystem()) {
                    // New ruler is aware of all nearby rulers and faction leaders.
                    EnsureAwarenessOf(starSystem.RulerList, starSystem.Faction.Get<FactionProximity>().NearbySystemList.SelectMany(s => s.RulerList));
                    EnsureAwarenessOf(starSystem.RulerList, starSystem.Faction.Get<FactionProximity>().NearbyFactionList.SelectMany(f => f.LeaderList));

                    // Nearby rulers are aware of this new ruler.
                    var nearbyFactionList = starSystem.Faction.Get<FactionProximity>().NearbyFactionList;
                    var averageNumberOfCharactersPerFaction = 32 * 2;
                    using (var rulerList = PooledList<Character>.Get(nearbyFactionList.Count * averageNumberOfCharactersPerFaction)) {
                        for (int i = 0; i < nearbyFactionList.Count; i++)
                            nearbyFactionList[i].AppendRulers(rulerList);

                        EnsureAwarenessOf(rulerList, starSystem.RulerList);
                    }

                    // This sequence is used twice below, once to collect the enemy rulers and once
                    // to gather the enemy leaders.
                    var factionsAtWarWithList = Wars.GetFactionsConsideredAtWarWith(starSystem.Faction);
                    using (var rulerList = PooledList<Character>.Get(10048)) {
                        foreach (var faction in factionsAtWarWithList) {
                            faction.AppendRulers(rulerList);
                        }
                        EnsureAwarenessOf(rulerList, starSystem.RulerList);
                    }

                    EnsureAwarenessOf(starSystem.RulerList, factionsAtWarWithList.SelectMany(f => f.LeaderList));

                    using (var rulerList = starSystem.Faction.GetRulers()) 
                        EnsureMutualAwareness(starSystem.RulerList, rulerList);

                    // Heads of every resident house in every system of the faction learn the new
                    // rulers.
                    EnsureAwarenessOf(starSystem.Faction.SystemList.SelectMany(s => s.ResidentHouseList.SelectMany(h => h.HeadList)), starSystem.RulerList);
                } else {
                    // Only nearby factions that list this system among their own nearby systems
                    // have their leaders learn the new ruling house's heads.
                    EnsureAwarenessOf(starSystem.Faction.Get<FactionProximity>().NearbyFactionList.Where(f => f.Get<FactionProximity>().NearbySystemList.Contains(starSystem)).SelectMany(f => f.LeaderList), rulingHouse.HeadList);

                    if (rulingHouse != null) {
                        EnsureAwarenessOf(rulingHouse.HeadList, starSystem.Faction.Get<FactionProximity>().NearbyFactionList.SelectMany(f => f.LeaderList));
                    }

                    EnsureAwarenessOf(starSystem.RulerList, Wars.GetFactionsConsideredAtWarWith(starSystem.Faction).SelectMany(f => f.LeaderList));

                    if (rulingHouse != null) {
                        using (var rulerList = starSystem.Faction.GetRulers()) {
                            EnsureMutualAwareness(rulingHouse.HeadList, rulerList);
                        }
                    }
                }

                // Runs in both branches, so the player may now see this system if the player knows
                // one of the new heads.
                EnsurePlayerVisibilityOfRuledSystem(rulingHouse.HeadList);
            }
        }

        /// <summary>
        /// Does nothing for a null head. IsLeader is tested before IsRuler, so a head that is both
        /// takes the leader branch. The steps after the branches apply to every new head.
        /// </summary>
        internal void HouseHeadChanged(House house, Character head)
        {
            if (head != null) {
                if (head.IsLeader()) {
                    EnsureAwarenessOf(head, house.GetFaction().Get<FactionProximity>().NearbySystemList.SelectMany(s => s.RulerList));
                    EnsureAwarenessOf(head, house.GetFaction().Get<FactionProximity>().NearbyFactionList.SelectMany(f => f.LeaderList));

                    var nearbyFactionList = house.GetFaction().Get<FactionProximity>().NearbyFactionList;
                    var averageNumberOfCharactersPerFaction = 32 * 2;
                    // The initial capacity is the number of nearby factions times 64, as in
                    // FactionCapitalChanged.
                    using (var rulerList = PooledList<Character>.Get(nearbyFactionList.Count * averageNumberOfCharactersPerFaction)) {
                        for (int i = 0; i < nearbyFactionList.Count; i++)
                            nearbyFactionList[i].AppendRulers(rulerList);

                        EnsureAwarenessOf(rulerList, head);
                    }


                    var factionsAtWarWithList = Wars.GetFactionsConsideredAtWarWith(house.GetFaction());
                    using (var rulerList = PooledList<Character>.Get(10048)) {
                        foreach (var faction in factionsAtWarWithList) {
                            faction.AppendRulers(rulerList);
                            // While the enemy rulers are being gathered, the head also learns each
                            // enemy faction's leaders, one faction at a time.
                            EnsureAwarenessOf(head, faction.LeaderList);
                        }
                        EnsureAwarenessOf(rulerList, head);
                    }

                    using (var rulerList = head.GetFaction().GetRulers()) {
                        EnsureMutualAwareness(head, rulerList);
                    }

                    // Every resident head across the faction's systems learns of the new leader.
                    EnsureAwarenessOf(house.GetFaction().SystemList.SelectMany(s => s.ResidentHouseList.SelectMany(h => h.HeadList)), head);
                } else if (head.IsRuler()) {
                    // Only nearby factions whose nearby systems include the house's home system
                    // have their leaders learn of this ruler.
                    EnsureAwarenessOf(house.GetFaction().Get<FactionProximity>().NearbyFactionList.Where(f => f.Get<FactionProximity>().NearbySystemList.Contains(house.HomeSystem)).SelectMany(f => f.LeaderList), head);
                    EnsureAwarenessOf(head, house.GetFaction().Get<FactionProximity>().NearbyFactionList.SelectMany(f => f.LeaderList));
                    EnsureAwarenessOf(head, Wars.GetFactionsConsideredAtWarWith(house.GetFaction()).SelectMany(f => f.LeaderList));

                    using (var rulerList = head.GetFaction().GetRulers()) {
                        EnsureMutualAwareness(head, rulerList);
                    }
                }
                
                // Whether leader, ruler or neither, the head is made mutually aware with the home
                // system's resident heads and the living members of the house.
                EnsureMutualAwareness(head, house.HomeSystem.ResidentHouseList.SelectMany(h => h.HeadList));
                EnsureMutualAwareness(head, house.LivingMemberList);
                
                EnsurePlayerVisibilityOfRuledSystem(head);
            }
        }

        /// <summary>
        /// The new house's heads learn the faction's leaders one-way, and are made mutually aware
        /// with the home system's resident heads and their own members. No player visibility check
        /// runs here.
        /// </summary>
        internal void AristocraticHouseCreated(House house)
        {
            // The heads know of the faction's leaders and each other and other nearby house heads.
            EnsureAwarenessOf(house.HeadList, house.GetFaction().LeaderList);
            EnsureMutualAwareness(house.HeadList, house.HomeSystem.ResidentHouseList.SelectMany(h => h.HeadList));
            EnsureMutualAwareness(house.HeadList, house.LivingMemberList);
        }

        /// <summary>
        /// One-way in each direction: each side's rulers learn the other side's leaders, but the
        /// leaders do not learn the enemy rulers here.
        /// </summary>
        internal void WarStarted(Faction attackingFaction, Faction defendingFaction)
        {
            using (var attackingFactionRulerList = attackingFaction.GetRulers()) {
                using (var defendingFactionRulerList = defendingFaction.GetRulers()) {
                    EnsureAwarenessOf(attackingFactionRulerList, defendingFaction.LeaderList);
                    EnsureAwarenessOf(defendingFactionRulerList, attackingFaction.LeaderList);
                }
            }
        }
    }
}
