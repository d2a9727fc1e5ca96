/*
 * Action by which a ruler rebels against their current leader, at large action-point cost and
 * behind the depose, rebellion and independence tutorial lock. Validity, the rebellion itself, its
 * moral acts, the title choice and the claim shown in text all come from the politics domain's
 * ruler-rebellion logic.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Utility;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Actions
{
	internal class RulerRebellionAction : CharacterAction
	{
		public RulerRebellionAction(Game game, Character actor) : base(game, actor)
		{
			TutorialLock = TutorialLock.DeposeRebellionAndIndependence;
		}

		public override string Name
		{
			get
			{
				return "Politics.RulerRebellionAction";
			}
		}

		public override Cost Cost
		{
			get
			{
				return Cost.AP_Large;
			}
		}

		protected override bool IsValidSimple()
		{
			return Game.Domains.Get<PoliticsDom>().RulerRebellion.IsValid(Actor);
		}

		public override IEnumerable<MoralAct> GetMoralActs()
		{
			// The moral acts come from the rebellion crime, with the actor and the actor's current
			// leader as the two characters, and null and false for the remaining arguments.
			return Game.Domains.Get<PoliticsDom>().RulerRebellion.RulerRebellionCrime.GetMoralActs(Actor, Actor.GetCurrentLeader(), null, false);
		}

		public override void Do()
		{
			Game.Domains.Get<PoliticsDom>().RulerRebellion.Rebel(Actor);
		}

		protected override Dictionary<string, object> GetTextParameterDictionary()
		{
			// This exposes the relevant personal claim to text scripts under "Claim". ChainAdd
			// returns the dictionary, which is why the base dictionary can be extended inline.
			return base.GetTextParameterDictionary().ChainAdd("Claim", Game.Domains.Get<PoliticsDom>().RulerRebellion.GetRelevantPersonalClaim(Actor));
		}

		protected override string GetTitleScriptKey(Entity context)
		{
			// With a relevant personal claim, the title switches to the pressing-claim wording.
			// The claim is looked up again on each call rather than stored.
			if (Game.Domains.Get<PoliticsDom>().RulerRebellion.GetRelevantPersonalClaim(Actor) == null)
			{
				return "Politics.RulerRebellionAction.Title";
			}
			else
			{
				return "Politics.RulerRebellionAction.PressingClaim.Title";
			}
		}
	}
}
