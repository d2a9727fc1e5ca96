/*
 * Ignores both the parameters and the supplied effect type, always building the fixed-type marker.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
	internal class OnlyIfAttackerTacticEffectFactory : TacticEffectFactory
	{
		public OnlyIfAttackerTacticEffectFactory(Game game)
			: base(game, "OnlyIfAttacker")
		{
		}

		public override ITacticEffect Create(Tactic tactic, TacticEffectType effectType, IList<string> paramList)
		{
			return new OnlyIfAttackerTacticEffect(Game, tactic);
		}
	}
}
