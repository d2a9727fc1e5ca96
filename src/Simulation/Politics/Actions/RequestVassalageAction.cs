/*
 * Action by which the actor's faction asks a target faction for vassalage, at a small action-point
 * cost and listed under Politics > External. The validity check, with the invalid-reason text
 * passed along, and the request both go to the politics domain's vassalage-offer logic. Suggested
 * info points to the target's current leader and to the faction with its claims panel.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Panels;
using Telmetra.StarDynasties.Engine.Text;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Actions
{
	internal class RequestVassalageAction : CharacterActionOnTargetFaction
	{
		/// <summary>
		/// This cost is exposed statically, and the Cost property returns it.
		/// </summary>
		public static readonly Cost FixedCost = Cost.AP_Small;

		public RequestVassalageAction(Game game, Character actor, Faction targetFaction) : base(game, actor, targetFaction)
		{
		}

		public override string Name
		{
			get
			{
				return "Politics.RequestVassalageAction";
			}
		}

		public override Cost Cost
		{
			get
			{
				return FixedCost;
			}
		}

		public override string[] GetHierarchy()
		{
			return new string[2]
			{
                "Politics",
                "External"
			};
		}

		public override VisibleValidity GetValidityExt(LazyText invalidReason)
		{
			return Game.Domains.Get<PoliticsDom>().OfferVassalage.CanRequest(Actor, TargetFaction, invalidReason);
		}

		public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
		{
			var infos = new List<SuggestedInfo>();
			infos.Add(new SuggestedInfo(TargetFaction.GetCurrentLeader(), new System.Type[] { }));
			infos.Add(new SuggestedInfo(TargetFaction, new System.Type[] { typeof(FactionClaimsPanel) }));
			return infos;
		}

		public override void Do()
		{
			// The request is made faction to faction, using the actor's own faction rather than
			// the actor.
			Game.Domains.Get<PoliticsDom>().OfferVassalage.Request(Actor.GetFaction(), TargetFaction);
		}
	}
}
