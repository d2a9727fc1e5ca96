/*
 * Wraps the claims domain's champion offer as a character action in which the actor offers to
 * champion a claim for a target character. The name, validity check, moral acts and execution are
 * each delegated to the OfferToChampion component fetched from ClaimsDom. The class itself
 * supplies only the fixed small AP cost, help topic, menu placement and text keys.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Scripts;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Actions
{

	class ChampionAction : CharacterActionOnCharacterAndClaim
	{
		public ChampionAction(Game game, Character actor, Character targetCharacter, Claim claim) : base(game, actor, targetCharacter, claim)
		{
			this.TutorialLock = TutorialLock.ClaimActions;
		}

		public override string Name
		{
			get
			{
				return Game.Domains.Get<Telmetra.StarDynasties.Engine.Claims.ClaimsDom>().OfferToChampion.GetChampionActionName(Actor, this.TargetCharacter, this.Claim);
			}
		}

		public override Cost Cost
		{
			get
			{
				return Cost.AP_Small;
			}
		}

		public override string HelpTopic
		{
			get
			{
				return "championing";
			}
		}

		public override string[] GetHierarchy()
		{
			return new string[] { "Claims" };
		}

		public override string GetCategory(Entity context)
		{
			// With a context entity the action is filed under Political, and without one it falls
			// back to the base category.
			if (context != null) return "Political";
			return base.GetCategory(context);
		}

		protected override string GetTitleScriptKey(Entity context)
		{
			// The short title key applies only when a context is given.
			if (context == null) return base.GetTitleScriptKey(context);
			return "Claims.ChampionAction.ShortTitle";
		}

		protected override string GetDescriptionScriptKey()
		{
			// When the actor targets themselves, the base description key is used and no demand
			// consequence is looked up.
			if (this.TargetCharacter == Actor) return base.GetDescriptionScriptKey();
			DemandConsequence c = Game.Domains.Get<Telmetra.StarDynasties.Engine.Claims.ClaimsDom>().PressClaimDemand.GetDemandConsequence(Actor, TargetCharacter);
			// The key follows the consequence that pressing the claim would have, so StartWar
			// selects the StartWar description. Any consequence not listed here falls through to
			// the EndWar text.
			if (c == DemandConsequence.NonRulerActorRebels) return "Claims.ChampionAction.Description";
			else if (c == DemandConsequence.ActorRebels) return "Claims.ChampionAction.ActorRebels.Description";
			else if (c == DemandConsequence.TargetRebels) return "Claims.ChampionAction.TargetRebels.Description";
			else if (c == DemandConsequence.StartWar) return "Claims.ChampionAction.StartWar.Description";
			else return "Claims.ChampionAction.EndWar.Description";
		}

		public override VisibleValidity GetValidityExt(LazyText invalidReason)
		{
			return Game.Domains.Get<Telmetra.StarDynasties.Engine.Claims.ClaimsDom>().OfferToChampion.CanOffer(Actor, TargetCharacter, Claim, invalidReason);
		}

		public override IEnumerable<MoralAct> GetMoralActs()
		{
			return Game.Domains.Get<Telmetra.StarDynasties.Engine.Claims.ClaimsDom>().OfferToChampion.ChampionMoralActFactory.GetMoralActs(Actor, TargetCharacter, Claim);
		}

		/// <summary>
		/// Performs the offer through the same component whose CanOffer check GetValidityExt
		/// reports.
		/// </summary>
		public override void Do()
		{
			Game.Domains.Get<Telmetra.StarDynasties.Engine.Claims.ClaimsDom>().OfferToChampion.Offer(Actor, TargetCharacter, Claim);
		}
	}
}
