/*
 * Sets up the core simulation domain: on Awake it builds the player-management, node/edge change
 * and traversal helpers (plain and masked), hooks checkers, a faction picker and telemetry into
 * other game services, and registers entity sub-panels and text-parser delegates. Of these
 * helpers, only the masked node changes receive the new-game and game-loaded notifications, which
 * are forwarded to them. IsAvailable combines life, health, age and arrest checks into one test
 * for story events.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core.Difficulty;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;
using Telmetra.StarDynasties.Engine.Simulation.Initialisation;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Text.Parsing;

namespace Telmetra.StarDynasties.Engine.Simulation.Core
{
    /// <summary>
    /// Marked to come after TraitDom.
    /// </summary>
    [After(typeof(TraitDom))]
    class CoreDom : Domain
    {
        /// <summary>
        /// Context key of the character who acts.
        /// </summary>
        public const string ActorKey = "Actor";

        private VisibilityDom Visibility;
        public PlayerManagement PlayerManagement { get; private set; }
        public CoreNodeChanges NodeChanges { get; private set; }
        public CoreEdgeChanges EdgeChanges { get; private set; }
        public CoreNetworkTraversal Traversal { get; private set; }

        /// <summary>
        /// Masked counterparts are built alongside the plain helpers as a separate set of objects
        /// and exposed separately.
        /// </summary>
        public CoreNodeChangesMasked MaskedNodeChanges { get; private set; }
        public CoreEdgeChangesMasked MaskedEdgeChanges { get; private set; }
        public CoreNetworkTraversalMasked MaskedTraversal { get; private set; }

        public override void Awake()
        {
            DifficultyManager.Initialize();

            Visibility = Game.Domains.Get<VisibilityDom>();
            PlayerManagement = new PlayerManagement(Game);
            NodeChanges = new CoreNodeChanges(Game);
            EdgeChanges = new CoreEdgeChanges(Game);
            Traversal = new CoreNetworkTraversal(Game);

            MaskedNodeChanges = new CoreNodeChangesMasked(Game);
            MaskedEdgeChanges = new CoreEdgeChangesMasked(Game);
            MaskedTraversal = new CoreNetworkTraversalMasked(Game);


            // These registrations reach into other domains and game services, so Awake is where
            // this domain plugs its checkers, faction picker and telemetry into them.
            Game.Domains.Get<InitialisationDom>().AddPlayerFactionPicker(new CorePlayerFactionPicker(Game));
            Game.Domains.Get<StateDom>().AddChecker(new CoreStateChecker(Game));
            Game.IntegrityChecker.AddIntegrityChecker(new CoreIntegrityChecker(Game));
            Game.Telemetry.RegisterTelemetrySource(new CoreTelemetry(Game));

            // Each call passes a panel type, a name, a predicate choosing which entities get the
            // tab, an icon and a tooltip key; History's predicate accepts every entity.
            Game.UIManager.AddEntitySubPanelFactory(typeof(RevisedHistoryPanel), "History", e => true, "contexttree", "Panel.History.Button.Tooltip");
            Game.UIManager.AddEntitySubPanelFactory(typeof(RevisedMembersPanel), "Members", e => e is House && e.IsEnabled, "minions", "Panel.Members.Button.Tooltip");
            Game.UIManager.AddEntitySubPanelFactory(typeof(RevisedHousesPanel), "Houses", e => e is StarSystem && ((StarSystem)e).IsPopulated(), "minions", "Panel.NotableHouses.Button.Tooltip");
            // Vassals shows for an enabled Faction, or for any House whose IsLeading returns true
            // even if that House is not enabled.
            Game.UIManager.AddEntitySubPanelFactory(typeof(VassalsPanel), "Vassals", e => (e is Faction && e.IsEnabled) || (e is House && (e as House).IsLeading()), "icon_vassals", "Panel.Vassals.Button.Tooltip");
            Game.UIManager.AddEntitySubPanelFactory(typeof(GuestsPanel), "Guests", e => (e is House && e.IsEnabled), "stateambassador", "Panel.Guests.Button.Tooltip");

            // One extensions instance serves every delegate below; each is registered under the
            // same name as its method.
            var p = new CoreParserExtensions(Game);
            Game.ParsingManager.AddDelegate("homeSystemOf", p.homeSystemOf);
            Game.ParsingManager.AddDelegate("houseOf", p.houseOf);
            Game.ParsingManager.AddDelegate("factionOf", p.factionOf);
            Game.ParsingManager.AddDelegate("legalHeadOf", p.legalHeadOf);
            Game.ParsingManager.AddDelegate("currentHeadOf", p.currentHeadOf);
            Game.ParsingManager.AddDelegate("currentLeaderOf", p.currentLeaderOf);
            Game.ParsingManager.AddDelegate("leagueOf", p.leagueOf);
            Game.ParsingManager.AddDelegate("isMale", p.isMale);
            Game.ParsingManager.AddDelegate("man", p.man);
            Game.ParsingManager.AddDelegate("ap", p.ap);

        }

        /// <summary>
        /// Of the helpers, only the masked node changes are notified here.
        /// </summary>
        public override void NewGameGenerated()
        {
            MaskedNodeChanges.NewGameGenerated();
        }

        public override void GameLoaded()
        {
            MaskedNodeChanges.GameLoaded();
        }

        /// <summary>
        /// A character is available for story events unless dead, ill, a child or under arrest.
        /// </summary>
        public bool IsAvailable(Character character)
        {
            // The && chain short-circuits left to right, so a dead character returns false without
            // the illness, age or arrest checks running.
            return character.IsAlive() && !Engine.HealthSys.HealthExtensions.IsIll(character) && character.IsAdult() && !ArrestDom.Components.CharacterArrestExtensions.IsUnderArrest(character);
        }
    }
}
