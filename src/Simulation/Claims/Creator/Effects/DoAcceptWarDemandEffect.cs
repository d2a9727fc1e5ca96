/*
 * Story effect that makes a ruler accept the war demand of a faction attacking them over a claim.
 * The claims domain is fetched from the game whenever references update and is kept in ClaimsDom.
 * Do resolves the ruler and attacker links and stops if either is null. It then asks
 * PressClaimDemand whether the demand can be accepted before acting on it.
 */
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Creator.Effects
{
    internal class DoAcceptWarDemandEffect : StoryNodeEffect
    {
        private readonly Link<Character> CurrentLeaderLink;
        private readonly Link<Faction> AttackingFactionLink;

        /// <summary>
        /// Assigned in OnRefsUpdated and left null while no game is attached. Do dereferences it,
        /// so references must have been updated with a game present before Do runs.
        /// </summary>
        private ClaimsDom ClaimsDom;
            
        public DoAcceptWarDemandEffect()
        {
            this.HelpInfo = "If the given ruler is being attacked by the given faction on the basis of a \r\nclaim, they will accept the war demand and press the claim";

            this.AddFixedChild(this.CurrentLeaderLink = new Link<Character>("Ruler"));
            this.AddFixedChild(this.AttackingFactionLink = new Link<Faction>("Attacking Faction"));
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            // The null-conditional access leaves ClaimsDom null instead of throwing when Game is
            // null.
            this.ClaimsDom = this.Game?.Domains.Get<ClaimsDom>();
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            Character character = this.CurrentLeaderLink.Get();
            if (character == null)
                return;

            Faction attackingFaction = this.AttackingFactionLink.Get();
            if (attackingFaction == null)
                return;

            // ConsiderWarDemand runs only when CanAcceptWarDemand reports that this ruler can
            // accept this attacker's demand.
            if (this.ClaimsDom.PressClaimDemand.CanAcceptWarDemand(character, attackingFaction))
            {
                this.ClaimsDom.PressClaimDemand.ConsiderWarDemand(character, attackingFaction, false);
            }
        }

        public override string GetDescriptionScript()
        {
            // Both links must hold a value. Otherwise null is returned instead of a partial
            // sentence.
            if (this.CurrentLeaderLink.HasValue && this.AttackingFactionLink.HasValue)
                return this.CurrentLeaderLink.GetDescriptionScript() + " accepts the war demand of " + this.AttackingFactionLink.GetDescriptionScript();

            return null;
        }
    }
}
