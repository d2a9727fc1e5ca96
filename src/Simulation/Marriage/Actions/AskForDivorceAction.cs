/*
 * Character action in which a married actor asks the marriage authority for a divorce rather than
 * divorcing outright. It is valid only for a living, married, healthy member of a ruling house.
 * Its moral consequences are judged as the granted-divorce crime against the current spouse, and
 * doing it raises a divorce request event.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Marriage;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Marriage.Actions {
	using Engine.HealthSys;
	using Core;

	internal class AskForDivorceAction : CharacterAction {
		readonly PersonalDom PersonalDom;
		readonly MarriageDom MarriageDom;

		public AskForDivorceAction(Game game, Character actor) : base(game, actor) {
			PersonalDom = Game.Domains.Get<PersonalDom>();
			MarriageDom = Game.Domains.Get<MarriageDom>();
		}

		public override string Name {
			get { return "Marriage.AskForDivorceAction"; }
		}

		public override Cost Cost {
			get { return Cost.AP_Large; }
		}

		protected override bool IsValidSimple() {
			return Actor != null && 
			       Actor.IsAlive() && 
			       PersonalDom.IsMarried(Actor) && 
			       ! Actor.IsIll() &&
			       Actor.House.IsRuling();
	    }

		public override IEnumerable<MoralAct> GetMoralActs() {
			// The spouse is looked up when the acts are requested, so it must still be the current
			// spouse at that point.
			return MarriageDom.GrantedDivorceCrime.GetMoralActs(Actor, PersonalDom.GetSpouse(Actor));
		}

		public override void Do() {
			// Only files a request through the marriage events. Whether the divorce happens is
			// decided there.
			Game.Domains.Get<MarriageDom>().MarriageEvents.RequestDivorce(Actor);
		}
	}
}
