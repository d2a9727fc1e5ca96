/*
 * Starts an investigation of a faction for the actor's house, grouped under Investigations, By
 * Faction with the investigation help topic. The cost is the shared
 * HouseInvestigation.InvestigationCost. Validity goes through CanInvestigateSubject with both
 * actor and faction, which writes any refusal into invalidReason. Do calls StartInvestigationOn on
 * the actor's house component.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Components;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Roles.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Actions
{
	class InvestigateFactionActionType : CharacterActionOnTargetFaction
	{
		public InvestigateFactionActionType(Game game, Character actor, Faction targetFaction)
			: base(game, actor, targetFaction)
		{
		}

		public override string Name
		{
			get
			{
				return "Security.InvestigateFactionAction";
			}
		}

		public override Cost Cost
		{
			get
			{
				return HouseInvestigation.InvestigationCost;
			}
		}

		public override string HelpTopic
		{
			get
			{
				return "investigation";
			}
		}

		public override string[] GetHierarchy()
		{
			return new[] { "Investigations", "By Faction" };
		}

		public override VisibleValidity GetValidityExt(LazyText invalidReason)
		{
			// Passing Actor lets the component judge the acting character as well as the target
			// faction.
			return Actor.House.Get<HouseInvestigation>().CanInvestigateSubject(Actor, TargetFaction, invalidReason);
		}

		public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
		{
			var info = new List<SuggestedInfo>();
			info.Add(new SuggestedInfo(TargetFaction));
			return info;
		}

		public override void Do()
		{
			// Only the faction is passed when starting; the actor is used in the validity check
			// alone.
			Actor.House.Get<HouseInvestigation>().StartInvestigationOn(TargetFaction);
		}
	}
}
