/*
 * Starts an investigation of another house for the actor's own house, listed under Investigations,
 * By House with the investigation help topic. It costs the shared
 * HouseInvestigation.InvestigationCost. GetValidityExt asks CanInvestigateSubject with the actor
 * and the target house. Do calls StartInvestigationOn on the actor's house component.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Components;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Roles.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Actions
{
	class InvestigateHouseActionType : CharacterActionOnTargetHouse
	{
		public InvestigateHouseActionType(Game game, Character actor, House house)
			: base(game, actor, house)
		{
		}

		public override string Name
		{
			get
			{
				return "Security.InvestigateHouseAction";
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
			return new[] { "Investigations", "By House" };
		}

		public override VisibleValidity GetValidityExt(LazyText invalidReason)
		{
			// The actor is supplied together with TargetHouse, so validity can depend on the
			// acting character.
			return Actor.House.Get<HouseInvestigation>().CanInvestigateSubject(Actor, TargetHouse, invalidReason);
		}

		public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
		{
			var info = new List<SuggestedInfo>();
			info.Add(new SuggestedInfo(TargetHouse));
			return info;
		}

		public override void Do()
		{
			// The target house is passed alone; the investigating house is the actor's.
			Actor.House.Get<HouseInvestigation>().StartInvestigationOn(TargetHouse);
		}
	}
}
