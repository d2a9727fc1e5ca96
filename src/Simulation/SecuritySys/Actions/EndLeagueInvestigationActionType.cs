/*
 * Ends the actor's house investigation of a league at trivial AP cost. Both the validity check and
 * the effect are delegated to the HouseInvestigation component of the actor's house.
 * CanEndInvestigation reports whether the league is currently endable and fills invalidReason if
 * not, and EndInvestigationOn removes it.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Components;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Roles.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Actions
{
	class EndLeagueInvestigationActionType : CharacterActionOnTargetLeague
	{
		public EndLeagueInvestigationActionType(Game game, Character actor, League targetLeague)
			: base(game, actor, targetLeague)
		{
		}

		public override string Name
		{
			get
			{
				return "Security.EndLeagueInvestigationAction";
			}
		}

		public override Cost Cost
		{
			get
			{
				return Cost.AP_Trivial;
			}
		}

		/// <summary>
		/// Appears directly under Investigations, with no By League level like the matching start
		/// action.
		/// </summary>
		public override string[] GetHierarchy()
		{
			return new[] { "Investigations" };
		}

		public override VisibleValidity GetValidityExt(LazyText invalidReason)
		{
			return Actor.House.Get<HouseInvestigation>().CanEndInvestigation(TargetLeague, invalidReason);
		}

		public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
		{
			var info = new List<SuggestedInfo>();
			info.Add(new SuggestedInfo(TargetLeague));
			return info;
		}

		public override void Do()
		{
			// Only the league is passed; the component belongs to the actor's house, which owns
			// the investigation.
			Actor.House.Get<HouseInvestigation>().EndInvestigationOn(TargetLeague);
		}
	}
}
