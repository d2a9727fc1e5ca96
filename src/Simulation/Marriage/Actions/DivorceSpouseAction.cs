/*
 * Action in which the actor divorces their own spouse directly, for actors who hold marriage
 * authority over themselves. Validity comes from MarriageDom's spouse-divorce rules, and the moral
 * cost is the granted-divorce crime against the spouse. Both partners are offered to the justice
 * panel, and doing the action divorces the actor at once through the marriage events.
 */
using Telmetra.StarDynasties.Engine.Marriage;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Marriage.Actions {
	using Engine.Actions;
	using DomainComponentModel;
	using RevisedTutorial;

	internal class DivorceSpouseAction : CharacterAction {
		MarriageDom MarriageDom;
		PersonalDom PersonalDom;

		public DivorceSpouseAction(Game game, Character actor) : base(game, actor) {
			MarriageDom = game.Domains.Get<MarriageDom>();
			PersonalDom = Game.Domains.Get<PersonalDom>();
			// Stays locked until the marriage and children tutorial stage unlocks it.
			TutorialLock = TutorialLock.MarriageChildren;
		}

		public override string Name {
			get { return "Marriage.DivorceSpouseAction"; }
		}
		public override Cost Cost {
			get { return Cost.AP_Large; }
		}

		public override string HelpTopic {
			get { return "marriage"; }
		}

		public override string[] GetHierarchy() {
			return new[] { "House Management", "Marriages" };
		}

		public override string GetCategory(Entity context) {
			return context is Character ? "Political" : base.GetCategory(context);
		}

		public override VisibleValidity GetValidityExt(LazyText invalidReason) {
			return MarriageDom.CanDivorceSpouse(Actor, invalidReason);
		}

		public override IEnumerable<MoralAct> GetMoralActs() {
			// The spouse is read when asked, so the acts need to be evaluated before Do dissolves
			// the marriage.
			return MarriageDom.GrantedDivorceCrime.GetMoralActs(Actor, PersonalDom.GetSpouse(Actor));
		}

		public override IEnumerable<SuggestedInfo> GetSuggestedInfo() {
			List<SuggestedInfo> list = new List<SuggestedInfo>();
			// The spouse comes first, then the actor, both opened in the justice panel.
			list.Add(new SuggestedInfo(PersonalDom.GetSpouse(Actor), new[] { typeof(JusticePanel) }));
			list.Add(new SuggestedInfo(Actor, new[] { typeof(JusticePanel) }));
			return list;
		}

		public override void Do() {
			// Divorces outright, unlike AskForDivorceAction, which only files a request.
			MarriageDom.MarriageEvents.Divorce(Actor);
		}
	}
}
