/*
 * Player-facing and AI action in which the actor proposes dissolving a house member's marriage,
 * with the member as the target. Validity comes from MarriageDom's divorce-suggestion rules. Moral
 * cost is charged against the member's spouse. The UI is pointed at both partners' justice panels,
 * and doing it proposes the divorce through the marriage events.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Marriage;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Marriage.Actions {
	using DomainComponentModel;
	using Core;

	internal class DivorceMemberAction : CharacterActionOnTargetCharacter {
		public DivorceMemberAction(Game game, Character actor, Character targetCharacter) : base(game, actor, targetCharacter) {
			// Stays locked until the marriage and children tutorial stage unlocks it.
			TutorialLock = TutorialLock.MarriageChildren;
		}

		public override string Name {
			get { return "Marriage.DivorceMemberAction"; }
		}
		public override Cost Cost {
			get { return Cost.AP_Large; }
		}

		public override string HelpTopic {
			get { return "marriage"; }
		}

		public override string[] GetHierarchy() {
			return new[] { "House Management", "Marriage" };
		}

		public override string GetCategory(Entity context) {
			// Listed under Political when it is offered in the context of a character, and
			// otherwise in the base category.
			return context is Character ? "Political" : base.GetCategory(context);
		}

		public override VisibleValidity GetValidityExt(LazyText invalidReason) {
			return Game.Domains.Get<MarriageDom>().CanSuggestDivorce(Actor, TargetCharacter, invalidReason);
		}

		public override IEnumerable<MoralAct> GetMoralActs() {
			// The moral acts target the member's spouse, not the member.
			return Game.Domains.Get<MarriageDom>().GrantedDivorceCrime.GetMoralActs(Actor, Game.Domains.Get<PersonalDom>().GetSpouse(TargetCharacter));
		}

	    public override IEnumerable<SuggestedInfo> GetSuggestedInfo() {
			List<SuggestedInfo> list = new List<SuggestedInfo>();
			list.Add(new SuggestedInfo(TargetCharacter, new[] { typeof(JusticePanel) }));
			// Works when TargetCharacter is married, because the spouse is entered as a second
			// suggestion.
			list.Add(new SuggestedInfo(Game.Domains.Get<PersonalDom>().GetSpouse(TargetCharacter), new[] { typeof(JusticePanel) }));
			return list;
		}
		public override void Do() {
			// Only the target is passed on, so the proposal event does not receive the acting
			// character.
			Game.Domains.Get<MarriageDom>().MarriageEvents.ProposeDivorce(TargetCharacter);
		}
	}
}
