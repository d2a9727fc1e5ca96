/*
 * Player or AI action through which a defending leader gives in to a war demand from an attacking
 * faction. Validity and the outcome are both delegated to the claims domain's press-claim demand
 * logic.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.RevisedTutorial;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Actions
{
	internal class AcceptWarDemandAction : CharacterActionOnTargetFaction
	{
		public AcceptWarDemandAction(Game game, Character defendingLeader, Faction attackingFaction) : base(game, defendingLeader, attackingFaction) 
		{
			// Access to this action is gated by the claim-actions tutorial lock.
			TutorialLock = TutorialLock.ClaimActions;
		}

		public override string Name => "Claims.AcceptWarDemandAction";

		public override Cost Cost => Cost.AP_Small;

		public override string HelpTopic => "claims";

		public override string[] GetHierarchy() { return new[] { "Claims" }; }
		/// <summary>
		/// The action is filed as "Political" only when a context entity is given; with a null
		/// context it gets an empty category.
		/// </summary>
		public override string GetCategory(Telmetra.StarDynasties.Engine.DomainComponentModel.Entity context) { return context != null ? "Political" : string.Empty; }

		public override VisibleValidity GetValidityExt(LazyText invalidReason)
		{
			// The claims domain decides validity and fills invalidReason when the action is not
			// allowed.
			return Game.Domains.Get<ClaimsDom>().PressClaimDemand.CanAcceptWarDemand(Actor, TargetFaction, invalidReason);
		}

		public override void Do()
		{
			// canRefuse is off, so the demand is accepted with no weighing of its own here.
			Game.Domains.Get<ClaimsDom>().PressClaimDemand.ConsiderWarDemand(Actor, TargetFaction, canRefuse: false);
		}
	}
}
