/*
 * Story filter on factions that passes when the tested faction is attacking the chosen defending
 * ruler over a claim and that ruler could accept the demand to end the war. The claims domain is
 * cached from the game in OnRefsUpdated. PassesFilter hands the ruler from OtherLink and the
 * tested faction to PressClaimDemand.CanAcceptWarDemand.
 */
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Creator.Filters
{
    [UseReadableName("Can Accept War Demand")]
    internal class CanAcceptWarDemandFilterOnFaction : FilterOnRelationship<Faction, Character>
    {
        /// <summary>
        /// Set in OnRefsUpdated and null while no game is attached. PassesFilter dereferences it
        /// without a check.
        /// </summary>
        private ClaimsDom ClaimsDom;

        public CanAcceptWarDemandFilterOnFaction() : base("Defending Ruler")
        {
            this.HelpInfo = "Is this faction attacking a ruler on the basis of a claim, and if so, can that \r\nruler accept the demand and end the war?";
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            this.ClaimsDom = this.Game?.Domains.Get<ClaimsDom>();
        }

        public override bool PassesFilter(Faction faction)
        {
            // The ruler is passed exactly as OtherLink resolves it, so a null ruler is handled
            // however CanAcceptWarDemand handles it.
            return this.ClaimsDom.PressClaimDemand.CanAcceptWarDemand(this.OtherLink.Get(), faction);
        }

        public override string GetDescriptionScript()
        {
            // The ruler object is inserted by string concatenation, not through the link's
            // description script.
            return "attacking " + this.OtherLink.Get() + " in a war that can be ended if the latter accepts the demand";
        }
    }
}
