/*
 * Starts an investigation of another character on behalf of the actor's house. It is shown under
 * Investigations, By Character and tied to the investigation help topic. Its cost comes from
 * HouseInvestigation.InvestigationCost, shared by every start-investigation action here.
 * GetValidityExt hands CanInvestigateSubject the actor as well as the target. Do then calls
 * StartInvestigationOn on the same house component.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Components;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Roles.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Actions
{
	class InvestigateCharacterActionType : CharacterActionOnTargetCharacter
	{
		public InvestigateCharacterActionType(Game game, Character actor, Character targetCharacter)
			: base(game, actor, targetCharacter)
		{
		}

		public override string Name
		{
			get
			{
				return "Security.InvestigateCharacterAction";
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
			return new[] { "Investigations", "By Character" };
		}

		public override VisibleValidity GetValidityExt(LazyText invalidReason)
		{
			// The actor is passed alongside the target, so the check can depend on who is acting,
			// not only on the house.
			return Actor.House.Get<HouseInvestigation>().CanInvestigateSubject(Actor, TargetCharacter, invalidReason);
		}

		public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
		{
			var info = new List<SuggestedInfo>();
			info.Add(new SuggestedInfo(TargetCharacter));
			return info;
		}

		public override void Do()
		{
			// Unlike the validity check, only the target is passed here; the actor plays no part
			// in starting.
			Actor.House.Get<HouseInvestigation>().StartInvestigationOn(TargetCharacter);
		}
	}
}
