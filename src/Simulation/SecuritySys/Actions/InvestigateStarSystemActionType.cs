/*
 * Starts an investigation of a star system for the actor's house, listed under Investigations, By
 * Star System with the investigation help topic. The cost is the shared
 * HouseInvestigation.InvestigationCost. Validity comes from CanInvestigateSubject with the actor
 * and the system, which records any refusal in invalidReason. Do calls StartInvestigationOn on the
 * actor's house component.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Components;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Roles.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Actions
{
	class InvestigateStarSystemActionType : CharacterActionOnTargetSystem
	{
		public InvestigateStarSystemActionType(Game game, Character actor, StarSystem targetSystem)
			: base(game, actor, targetSystem)
		{
		}

		public override string Name
		{
			get
			{
				return "Security.InvestigateSystemAction";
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
			return new[] { "Investigations", "By Star System" };
		}

		public override VisibleValidity GetValidityExt(LazyText invalidReason)
		{
			// The acting character is passed with the system, so the check can weigh both.
			return Actor.House.Get<HouseInvestigation>().CanInvestigateSubject(Actor, TargetSystem, invalidReason);
		}

		public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
		{
			var info = new List<SuggestedInfo>();
			info.Add(new SuggestedInfo(TargetSystem));
			return info;
		}

		public override void Do()
		{
			// Only the system is passed; the actor is used in the validity check alone.
			Actor.House.Get<HouseInvestigation>().StartInvestigationOn(TargetSystem);
		}
	}
}
