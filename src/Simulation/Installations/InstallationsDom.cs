/*
 * Sets up the installation subsystem after story events, the map and the economy. It owns the
 * blueprint catalog, the repair and abandon logic and the repair assignment factory. It also
 * registers a UI panel, a map mode, a player suggestion and an unrest factor. New games seed
 * installations in every colonized system. Loaded games and mod reloads relink existing
 * installations to the current blueprints and regenerate any system left with none.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Suggestions;
using log4net;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Installations {
    /// <summary>
    /// Manages installations in systems.
    /// </summary>
    [After(typeof(StoryEventsDom))]
    [After(typeof(MapDom))]
    [After(typeof(EconomyDom))]
    class InstallationsDom : Domain, ISuggestionGenerator {
        public InstallationBlueprints Blueprints { get; private set; }
        public InstallationsRepairAbandon RepairAbandon { get; private set; }
        public RepairInstallationAssignmentFactory RepairInstallationFactory { get; private set; }

        public override void Awake() {
            base.Awake();

            // Creating the catalog also loads it and subscribes it to mod reloads.
            Blueprints = new InstallationBlueprints(Game);
            RepairAbandon = new InstallationsRepairAbandon(Game);

            Game.Domains.Get<AssignmentDom>().RegisterFactory(RepairInstallationFactory = new RepairInstallationAssignmentFactory(Game));

            // The panel button is offered only for colonized star systems.
            Game.UIManager.AddEntitySubPanelFactory(typeof(InstallationsPanel), "Installations", (e) => { return e is StarSystem && ((StarSystem)e).IsColonized; }, "icon_investigator", "Installations.InstallationsPanel.Button.Tooltip");

            Game.Domains.Get<SuggestionGenerator>().Add(this);

            Game.Domains.Get<MapDom>().AddMapMode(new InstallationsMapMode(Game));

            Game.Domains.Get<SystemRebellionDom>().Add(new InstallationsUnrestFactor());
        }

        public override void NewGameGenerated() {
            base.NewGameGenerated();

            foreach(var system in Game.Galaxy.AllStarSystemList.Where(s => s.IsColonized)) {
                // Capitals get 2 installations. Other systems get 2 when Game.Random.Next(3)
                // returns 0, and 1 otherwise.
                system.Get<StarInstallations>().GenerateInitialInstallations(system.IsCapitalSystem() ? 2 : Game.Random.Next(3) == 0 ? 2 : 1);
            }
        }

        public override void GameLoaded() {
            base.GameLoaded();

            // Rebinds saved installations to the blueprint catalog loaded for this session.
            RelinkInstallationsWithBlueprints();

        }

        IEnumerable<IPlayerSuggestion> ISuggestionGenerator.GetSuggestions() {
            var homeSystem = Game.PlayerHouse.HomeSystem;
            if(homeSystem != null) {
                var installations = homeSystem.Get<StarInstallations>();
                // Integer division sets the threshold: with 7 installations it is 2. The
                // suggestion appears when at most 2 are functional and at least one installation
                // in disrepair has a repair cost the player can pay.
                if(installations != null && installations.NumFunctionalInstallations <= (installations.NumInstallations / 3) && installations.InstallationList.Any(n => n.State == InstallationState.InDisrepair && n.RepairMoneyCost.CanPay(Game.PlayerCharacter))) {
                    yield return new SimplePlayerSuggestion(Game, "icon_economywarning", SuggestionGenerator.IconInfo, LazyText.Get(Parameters.GetString("Installations.Suggestion.HomeInstallations", true, null)), homeSystem, new SuggestedInfo(homeSystem));
                }
            }
        }

        /// <summary>
        /// Also runs after a mods reload, once the catalog is rebuilt. For each colonized system,
        /// installations that cannot be relinked are dropped. A system left empty is regenerated
        /// with argument 0.
        /// </summary>
        public void RelinkInstallationsWithBlueprints() {
            foreach(var system in Game.Galaxy.AllStarSystemList.Where(s => s.IsColonized)) {
                var installations = system.Get<StarInstallations>();
                if(installations != null) {
                    installations.RelinkInstallationsAndRemoveUnlinked();

                    if(installations.InstallationList.Count == 0) {
                        installations.GenerateInitialInstallations(0);

                        var econ = system.Get<StarEconomy>();
                        // Sets InfrastructureLevel − 4 installations functional at random, so
                        // level 6 gives 2. Levels of 4 or below leave the regenerated set as
                        // generated.
                        if(econ.InfrastructureLevel > 4) {
                            installations.SetStateFunctionalAtRandom(econ.InfrastructureLevel - 4, false);
                        }
                    }
                }
            }
        }
    }
}
