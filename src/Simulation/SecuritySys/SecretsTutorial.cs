/*
 * Ties the secrets feature to tutorial progress and depends on the roles tutorial. It introduces
 * the feature through a security-role advisor update. EnableFeatures registers the player action,
 * the Secrets entity panel, the suggestion generator, the AI nodes and the negotiation factory,
 * and DisableFeatures removes each of them again.
 */
using System.Collections.Generic;
using System.Reflection;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.SecuritySys.Actions;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.DiplomacySys;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Suggestions;
using Telmetra.StarDynasties.Engine.AI;
using Telmetra.StarDynasties.Engine.AI.Common;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Negotiation;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys {
    [After(typeof(DiplomacyTutorial))]
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    class SecretsTutorial : Tutorial {
        /// <summary>
        /// Set in InitializeExt, which has to run before either feature method uses it.
        /// </summary>
        SecurityDom SecurityDom;

        protected override void InitializeExt() {
            this.SecurityDom = this.Game.Domains.Get<SecurityDom>();
            this.AddDependency<RolesTutorial>();
            this.AddUpdate("Secrets.TutorialUpdate1", AdvisorType.Role, HouseRole.Security);
        }
        /// <summary>
        /// The panel button is offered only for Character entities.
        /// </summary>
        protected override void EnableFeatures() {
            this.SecurityDom.AddPlayerActionFactory(new RevealSecretPlayerActionFactory(this.Game));
                
            this.Game.UIManager.AddEntitySubPanelFactory(typeof(SecretsPanel), "Secrets",
                e => e is Character,
                "icon_secretcoverup",
                "Panel.Secrets.Button.Tooltip");
            this.Game.Domains.Get<SuggestionGenerator>().Add(this.SecurityDom.SuggestionGenerator);

            //Used to identify secrets that ruler AI may wish reveal 
            this.Game.AI.LeaderAI.Get<LeaderAggression>().AddChildNode(new ConsiderRevealingSecretsRuler(this.Game));
            // Leader and ruler AIs take the ruler variant through their aggression nodes. Member,
            // noble and ruling-member AIs take the non-ruler variant directly.
            this.Game.AI.RulerAI.Get<RulerAggression>().AddChildNode(new ConsiderRevealingSecretsRuler(this.Game));
            this.Game.AI.MemberAI.AddChildNode(new ConsiderRevealingSecretsNonRuler(this.Game));
            this.Game.AI.NobleAI.AddChildNode(new ConsiderRevealingSecretsNonRuler(this.Game));
            this.Game.AI.RulingMemberAI.AddChildNode(new ConsiderRevealingSecretsNonRuler(this.Game));

            this.Game.Domains.Get<NegotiationDom>().AddFactory(new RevealSecretNegotiableFactory(this.Game));
        }
        /// <summary>
        /// Removes entries by type, matching one-to-one the instances EnableFeatures added, so each
        /// addition there needs its removal here.
        /// </summary>
        protected override void DisableFeatures() {
            this.SecurityDom.RemovePlayerActionFactory<RevealSecretPlayerActionFactory>();

            this.Game.UIManager.RemoveSubPanelFactory<SecretsPanel>();
            this.Game.Domains.Get<SuggestionGenerator>().Remove(this.SecurityDom.SuggestionGenerator);
            this.Game.AI.LeaderAI.Get<LeaderAggression>().Remove<ConsiderRevealingSecretsRuler>();
            this.Game.AI.RulerAI.Get<RulerAggression>().Remove<ConsiderRevealingSecretsRuler>();
            this.Game.AI.MemberAI.Remove<ConsiderRevealingSecretsNonRuler>();
            this.Game.AI.NobleAI.Remove<ConsiderRevealingSecretsNonRuler>();
            this.Game.AI.RulingMemberAI.Remove<ConsiderRevealingSecretsNonRuler>();

            this.Game.Domains.Get<NegotiationDom>().RemoveFactory<RevealSecretNegotiableFactory>();
        }
    }
}
