/*
 * Ends the actor's house investigation of a star system at trivial AP cost. GetValidityExt
 * delegates to CanEndInvestigation on the actor's house HouseInvestigation, which also writes any
 * reason for refusal. Do calls EndInvestigationOn on the same component with the same system.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Components;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Roles.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Actions
{
	class EndSystemInvestigationActionType : CharacterActionOnTargetSystem
	{
		public EndSystemInvestigationActionType(Game game, Character actor, StarSystem targetSystem)
			: base(game, actor, targetSystem)
		{
		}

		public override string Name
		{
			get
			{
				return "Security.EndSystemInvestigationAction";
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
		/// Listed straight under Investigations, with no By Star System level as used by the start
		/// action.
		/// </summary>
		public override string[] GetHierarchy()
		{
			return new[] { "Investigations" };
		}

		public override VisibleValidity GetValidityExt(LazyText invalidReason)
		{
			return Actor.House.Get<HouseInvestigation>().CanEndInvestigation(TargetSystem, invalidReason);
		}

		public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
		{
			var info = new List<SuggestedInfo>();
			info.Add(new SuggestedInfo(TargetSystem));
			return info;
		}

		public override void Do()
		{
			// The system is the investigated subject; Actor.House owns the investigation being
			// closed.
			Actor.House.Get<HouseInvestigation>().EndInvestigationOn(TargetSystem);
		}
	}
}
