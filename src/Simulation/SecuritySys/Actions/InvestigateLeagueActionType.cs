/*
 * Starts an investigation of a league for the actor's house, placed under Investigations, By
 * League and linked to the investigation help topic. Its cost is the shared
 * HouseInvestigation.InvestigationCost, the same value used for characters, factions, houses and
 * systems. CanInvestigateSubject receives the actor and the league and explains any refusal in
 * invalidReason. Do calls StartInvestigationOn.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Components;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Roles.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Actions
{
	class InvestigateLeagueActionType : CharacterActionOnTargetLeague
	{
		public InvestigateLeagueActionType(Game game, Character actor, League targetLeague)
			: base(game, actor, targetLeague)
		{
		}

		public override string Name
		{
			get
			{
				return "Security.InvestigateLeagueAction";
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
			return new[] { "Investigations", "By League" };
		}

		public override VisibleValidity GetValidityExt(LazyText invalidReason)
		{
			// The actor joins the target in the check, so the acting character, not just the
			// house, can decide validity.
			return Actor.House.Get<HouseInvestigation>().CanInvestigateSubject(Actor, TargetLeague, invalidReason);
		}

		public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
		{
			var info = new List<SuggestedInfo>();
			info.Add(new SuggestedInfo(TargetLeague));
			return info;
		}

		public override void Do()
		{
			// Starting needs only the league; the actor takes part in validation only.
			Actor.House.Get<HouseInvestigation>().StartInvestigationOn(TargetLeague);
		}
	}
}
