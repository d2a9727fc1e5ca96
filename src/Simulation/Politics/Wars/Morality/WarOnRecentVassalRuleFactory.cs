/*
 * Moral rule factory that penalizes declaring war on a faction the actor's faction granted
 * independence to fewer than 20 whole years ago. It adds a -2 rule whose text receives the year
 * limit as MinYears.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Morality {
	internal class WarOnRecentVassalRuleFactory : IMoralRuleFactory {
		public const int YearsBeforeCantDeclareWarWithoutPenalty = 20;

		private readonly Game Game;

		public WarOnRecentVassalRuleFactory( Game game ) {
			this.Game = game;
		}

		public void ApplyIfRelevant( MoralAct act, Dictionary<string, object> parameterDictionary ) {
			var actorFaction = act.Actor.GetFaction();
			var otherFactionPolitics = act.TargetCharacter.GetFaction().Get<FactionPolitics>();

			// The gap is taken through FloorDifferenceInYears, e.g. a result of 19 still adds the
			// rule and 20 does not.
			if (otherFactionPolitics.GrantedIndependenceBy == actorFaction &&
				TimeDom.FloorDifferenceInYears(
					otherFactionPolitics.GrantedIndependenceTime,
					this.Game.Galaxy.CurrentTime ) < YearsBeforeCantDeclareWarWithoutPenalty) {
				act.AddMoralRule( new CustomRule( this.Game ) );
			}
		}

		private class CustomRule : MoralRule {
			public CustomRule( Game game ) : base( game,
				"Politics.Wars.DoNotDeclareWarOnRecentVassalMoralRule",
				-2 ) {
			}

			protected override void ExtendTextGenerationDictionary( Dictionary<string,object> parameterDictionary ) {
				parameterDictionary["MinYears"] = YearsBeforeCantDeclareWarWithoutPenalty;
			}
		}
	}
}
