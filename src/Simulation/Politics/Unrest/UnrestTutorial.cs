/*
 * Tutorial step for unrest that depends on the diplomacy and rebellion tutorials and adds a
 * security-advisor update. Enabling it adds the rebellion-risk sub-panel for populated star
 * systems and registers UnrestDom as a suggestion generator; disabling it removes both.
 */
using System.Collections.Generic;
using System.Reflection;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.DiplomacySys;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;
using Telmetra.StarDynasties.Engine.Suggestions;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Unrest {
    [After(typeof(SecretsTutorial))]
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    class UnrestTutorial : Tutorial {
        private UnrestDom UnrestDom;
        
        protected override void InitializeExt() {
            base.InitializeExt();
            // The same UnrestDom instance is added in EnableFeatures and removed in
            // DisableFeatures, so the removal finds exactly what was registered.
            this.UnrestDom = Game.Domains.Get<UnrestDom>();
            AddDependency<DiplomacyTutorial>();
            AddDependency<RebellionTutorial>();
            AddUpdate("Unrest.TutorialUpdate", AdvisorType.Role, HouseRole.Security);
        }

        protected override void EnableFeatures() {
            base.EnableFeatures();
            Game.UIManager.AddEntitySubPanelFactory(typeof(SystemRebellionPanel), "Rebellion Risk",
                e => {
                    // The sub-panel is offered only for StarSystem entities that are populated;
                    // the "as" cast runs only after the "is" check has passed.
                    return e is StarSystem && (e as StarSystem).IsPopulated();
                },
                "icon_revoltnoble", "Panel.RebellionRisk.Button.Tooltip");
            Game.Domains.Get<SuggestionGenerator>().Add(UnrestDom);

        }

        protected override void DisableFeatures() {
            base.DisableFeatures();
            Game.UIManager.RemoveSubPanelFactory<SystemRebellionPanel>();
            Game.Domains.Get<SuggestionGenerator>().Remove(UnrestDom);
        }
    }
}
