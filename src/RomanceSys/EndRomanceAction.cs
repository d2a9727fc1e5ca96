/*
 * Two actions on a target character, both locked behind the Love tutorial lock and both delegating
 * to RomanceDom. EndRomanceAction checks CanEndRomance and, when performed, ends the romance with
 * the actor passed as the initiating character. SuggestIllicitRomanceAction costs more and is
 * flagged as dangerous. It sits under Personal, then Proposition, and hands execution to the
 * domain's SuggestIllicitRomanceEvent. The AI nodes for ending romances and for proposals build
 * these same actions.
 */
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.RomanceSys {
	internal class EndRomanceAction : CharacterActionOnTargetCharacter {
		public EndRomanceAction(Game game, Character actor, Character targetCharacter) : base(game, actor, targetCharacter) {
			this.TutorialLock = RevisedTutorial.TutorialLock.Love;
		}

		public override string Name {
			get {
				return "Romance.EndRomanceAction";
			}
		}

		public override Cost Cost {
			get {
				return Cost.AP_Trivial;
			}
		}

		public override string[] GetHierarchy() {
			return new string[] {
				"Personal"
			};
		}

		public override VisibleValidity GetValidityExt(LazyText invalidReason) {
			return this.Game.Domains.Get<RomanceDom>().CanEndRomance(this.Actor, this.TargetCharacter, invalidReason);
		}

		public override IEnumerable<SuggestedInfo> GetSuggestedInfo() {
			// The target character is the only suggested info entry.
			List<SuggestedInfo> result = new List<SuggestedInfo>();
            result.Add(new SuggestedInfo(this.TargetCharacter));
			return result;
		}

		public override void Do() {
			// The actor is passed as the third argument here, whereas the calls in
			// CharacterRomance pass null. The final true matches OnDisable but not the
			// spouse-change path, which passes false.
			this.Game.Domains.Get<RomanceDom>().EndRomance(this.Actor, this.TargetCharacter, this.Actor, true);
		}
	}


    internal class SuggestIllicitRomanceAction : CharacterActionOnTargetCharacter {
		public SuggestIllicitRomanceAction(Game game, Character actor, Character targetCharacter) : base(game, actor, targetCharacter) {
			this.TutorialLock = RevisedTutorial.TutorialLock.Love;
		}

		public override string Name {
			get {
				return "Romance.SuggestIllicitRomanceAction";
			}
		}

		public override Cost Cost {
			get {
				return Cost.AP_Small;
			}
		}

		public override bool IsDangerous {
			get {
				return true;
			}
		}

		public override string[] GetHierarchy() {
			return new string[] {
				"Personal",
				"Proposition"
			};
		}

		protected override Dictionary<string, object> GetTextParameterDictionary() {
            // Adds SecretDifficulty to the text parameters. It uses the Medium difficulty name
            // when actor and target share a location and the Easy name otherwise.
            return base.GetTextParameterDictionary().ChainAdd("SecretDifficulty", this.Actor.Location == this.TargetCharacter.Location ? SecuritySys.SecurityDom.GetName(Simulation.SecuritySys.SecretDiscoveryDifficulty.Medium) : SecuritySys.SecurityDom.GetName(Simulation.SecuritySys.SecretDiscoveryDifficulty.Easy));
		}

		/// <summary>
		/// This is the same RomanceDom check the AI proposal node uses to filter candidates, here
		/// with the reason text filled in.
		/// </summary>
		public override VisibleValidity GetValidityExt(LazyText invalidReason) {
			return this.Game.Domains.Get<RomanceDom>().CanSuggestRomance(this.Actor, this.TargetCharacter, invalidReason);
		}

		public override IEnumerable<SuggestedInfo> GetSuggestedInfo() {
            List<SuggestedInfo> result = new List<SuggestedInfo>();
            result.Add(new SuggestedInfo(this.TargetCharacter));
			return result;
		}

		public override void Do() {
			// All effects of the suggestion happen inside the event's Do; this action only
			// supplies the actor and the target.
			this.Game.Domains.Get<RomanceDom>().SuggestIllicitRomanceEvent.Do(this.Actor, this.TargetCharacter);
		}
	}
}
