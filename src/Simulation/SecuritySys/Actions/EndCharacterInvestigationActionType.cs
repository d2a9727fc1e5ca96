/*
 * Lets a character end their house's investigation of a target character, for a trivial AP cost.
 * GetValidityExt and Do both go through the actor's house HouseInvestigation component.
 * CanEndInvestigation decides validity and fills invalidReason, and EndInvestigationOn performs
 * the ending for the same target.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Components;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Roles.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Actions
{
	class EndCharacterInvestigationActionType : CharacterActionOnTargetCharacter
	{
		public EndCharacterInvestigationActionType(Game game, Character actor, Character targetCharacter)
			: base(game, actor, targetCharacter)
		{
		}

		public override string Name
		{
			get
			{
				return "Security.EndCharacterInvestigationAction";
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
		/// Listed directly under Investigations, with no per-target subgroup such as the start
		/// actions use.
		/// </summary>
		public override string[] GetHierarchy()
		{
			return new[] { "Investigations" };
		}

		public override VisibleValidity GetValidityExt(LazyText invalidReason)
		{
			return Actor.House.Get<HouseInvestigation>().CanEndInvestigation(TargetCharacter, invalidReason);
		}

		public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
		{
			var info = new List<SuggestedInfo>();
			info.Add(new SuggestedInfo(TargetCharacter));
			return info;
		}

		public override void Do()
		{
			// Only the target is passed; the actor's house component is the one whose
			// investigation ends.
			Actor.House.Get<HouseInvestigation>().EndInvestigationOn(TargetCharacter);
		}
	}
}
