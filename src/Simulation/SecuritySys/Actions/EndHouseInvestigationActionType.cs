/*
 * Ends the actor's house investigation of another house, charged at trivial AP cost.
 * GetValidityExt asks the actor's house HouseInvestigation whether that investigation can end, and
 * passes invalidReason along for the explanation. Do calls EndInvestigationOn on the same
 * component with the same target house.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Components;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Roles.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Actions
{
	class EndHouseInvestigationActionType : CharacterActionOnTargetHouse
	{
		public EndHouseInvestigationActionType(Game game, Character actor, House targetHouse)
			: base(game, actor, targetHouse)
		{
		}

		public override string Name
		{
			get
			{
				return "Security.EndHouseInvestigationAction";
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
		/// Sits directly under Investigations, without the By House level used when starting one.
		/// </summary>
		public override string[] GetHierarchy()
		{
			return new[] { "Investigations" };
		}

		public override VisibleValidity GetValidityExt(LazyText invalidReason)
		{
			return Actor.House.Get<HouseInvestigation>().CanEndInvestigation(TargetHouse, invalidReason);
		}

		public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
		{
			var info = new List<SuggestedInfo>();
			info.Add(new SuggestedInfo(TargetHouse));
			return info;
		}

		public override void Do()
		{
			// TargetHouse is the investigated house; Actor.House owns the investigation being
			// ended.
			Actor.House.Get<HouseInvestigation>().EndInvestigationOn(TargetHouse);
		}
	}
}
