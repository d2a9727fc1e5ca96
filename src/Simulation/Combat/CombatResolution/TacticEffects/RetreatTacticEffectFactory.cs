/*
 * Ignores every parameter and builds the retreat effect from the tactic and effect type.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
	internal class RetreatTacticEffectFactory : TacticEffectFactory
	{
		public RetreatTacticEffectFactory(Game game)
			: base(game, "Retreat")
		{
		}

		public override ITacticEffect Create(Tactic tactic, TacticEffectType effectType, IList<string> paramList)
		{
			return new RetreatTacticEffect(Game, tactic, effectType);
		}
	}
}
