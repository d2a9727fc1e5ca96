/*
 * Presents arranging a marriage for a target character as a character action. It holds no rules of
 * its own: it fetches the marriage domain on each use and hands the cost to its
 * ArrangeMarriageEvent, the validity check to CanArrangeMarriage, and the execution to the event's
 * Do.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Marriage.Actions {
	class ArrangeMarriageAction : CharacterActionOnTargetCharacter {

		public ArrangeMarriageAction(Game game, Character actor, Character targetCharacter)
			: base(game, actor, targetCharacter) {
			this.TutorialLock = RevisedTutorial.TutorialLock.MarriageChildren;
		}

		public override string Name {
			get { return "Marriage.ArrangeMarriageAction"; }
		}

		public override string HelpTopic {
			get { return "marriage"; }
		}


		/// <summary>
		/// Recomputed from the event for this actor and target on every read, so Do below reads a
		/// fresh value.
		/// </summary>
		public override Cost Cost {
			get {
				return this.Game.Domains.Get<MarriageDom>().ArrangeMarriageEvent.GetCost(this.Actor, this.TargetCharacter);
			}
		}
		public override string[] GetHierarchy() {
			return new string[] {
				"House Management",
				"Marriage"
			};
		}
		/// <summary>
		/// The action is filed under Political only when it is shown in the context of a character;
		/// any other context gets the base category.
		/// </summary>
		public override string GetCategory(DomainComponentModel.Entity context) {
			if (context is Character) {
				return "Political";
			}
			return base.GetCategory(context);
		}
		public override VisibleValidity GetValidityExt(LazyText invalidReason) {
			return this.Game.Domains.Get<MarriageDom>().CanArrangeMarriage(this.Actor, this.TargetCharacter, invalidReason);
		}
		public override IEnumerable<SuggestedInfo> GetSuggestedInfo() {
			List<SuggestedInfo> info = new List<SuggestedInfo>();
			info.Add(new SuggestedInfo(this.TargetCharacter, typeof(Simulation.Kinship.FamilyPanel)));
			return info;
		}
		public override void Do() {
			this.Cost.Refund(this.Actor);
			this.Game.Domains.Get<MarriageDom>().ArrangeMarriageEvent.Do(this.Actor, this.TargetCharacter);
		}
	}
}
