/*
 * Lets an actor demand a claim from a target character, getting its name, validity check, moral
 * consequences and effect from the ClaimsDom domain held by the game. Validity comes from the
 * pressing component, moral acts from the demand crime, and the demand itself from the
 * press-claim-demand component. The title key depends on whether a context is given and on a
 * disambiguation flag.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.RevisedTutorial;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Actions
{
    class DemandAction : CharacterActionOnCharacterAndClaim
    {
        /// <summary>
        /// Set once at construction and false by default; it picks the disambiguation variant of
        /// the short title.
        /// </summary>
        private Boolean NeedsDisambiguation;

        public DemandAction(Game game, Character actor, Character targetCharacter, Claim claim, Boolean needsDisambiguation=false)
            : base(game, actor, targetCharacter, claim)
        {
            this.TutorialLock = TutorialLock.ClaimActions;
            this.NeedsDisambiguation = needsDisambiguation;
        }

        public override string Name
        {
            get { return this.Game.Domains.Get<ClaimsDom>().PressClaimDemand.GetDemandActionName(this.TargetCharacter, this.Claim); }
        }

        public override Cost Cost
        {
            get { return Cost.AP_Small; }
        }

        public override String HelpTopic
        {
            get { return "claims"; }
        }

        public override string[] GetHierarchy()
        {
            return new[] { "Claims" };
        }

        public override string GetCategory(Entity context)
        {
            // With a context the action is filed as Political; without one the base category
            // applies.
            return context != null ? "Political" : base.GetCategory(context);
        }

        protected override String GetTitleScriptKey(Entity context)
        {
            // With no context the base title key is used; otherwise the short title is used,
            // switching to its disambiguation variant when the flag is set.
            if (context == null)
                return base.GetTitleScriptKey(context);
            if (!this.NeedsDisambiguation)
                return "Claims.DemandAction.ShortTitle";
            else
                return "Claims.DemandAction.ShortTitle.Disambiguation";
        }

        public override VisibleValidity GetValidityExt(Text.LazyText invalidReason)
        {
            return this.Game.Domains.Get<ClaimsDom>().Pressing.CanDemand(this.Claim, this.Actor, this.TargetCharacter, invalidReason);
        }

        public override IEnumerable<MoralAct> GetMoralActs()
        {
            // The claim reaches the crime's moral-act lookup only through this dictionary, under
            // the key "Claim".
            return this.Game.Domains.Get<ClaimsDom>().PressClaimDemand.DemandCrime.GetMoralActs(this.Actor, this.TargetCharacter,
                new Dictionary<String, Object> { { "Claim", this.Claim } });
        }

        public override void Do()
        {
            // The actor is passed twice, as the demander and again as the last argument.
            this.Game.Domains.Get<ClaimsDom>().PressClaimDemand.DynamicDemand(this.Actor, this.TargetCharacter, this.Claim, this.Actor);
        }
    }
}
