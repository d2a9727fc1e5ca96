/*
 * Lets a character end their house's investigation of a faction at trivial AP cost. Validity comes
 * from HouseInvestigation.CanEndInvestigation on the actor's house, which also writes any refusal
 * into invalidReason. Do then calls EndInvestigationOn with the same faction, so the check and the
 * effect refer to one target.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Components;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Roles.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Actions
{
	class EndFactionInvestigationActionType : CharacterActionOnTargetFaction
	{
		public EndFactionInvestigationActionType(Game game, Character actor, Faction targetFaction)
			: base(game, actor, targetFaction)
		{
		}

		public override string Name
		{
			get
			{
				return "Security.EndFactionInvestigationAction";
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
		/// Single-level placement under Investigations, unlike the start actions, which add a By
		/// Faction level.
		/// </summary>
		public override string[] GetHierarchy()
		{
			return new[] { "Investigations" };
		}

		public override VisibleValidity GetValidityExt(LazyText invalidReason)
		{
			return Actor.House.Get<HouseInvestigation>().CanEndInvestigation(TargetFaction, invalidReason);
		}

		public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
		{
			var info = new List<SuggestedInfo>();
			info.Add(new SuggestedInfo(TargetFaction));
			return info;
		}

		public override void Do()
		{
			// Acts on the actor's house component, not the target faction's.
			Actor.House.Get<HouseInvestigation>().EndInvestigationOn(TargetFaction);
		}
	}
}
