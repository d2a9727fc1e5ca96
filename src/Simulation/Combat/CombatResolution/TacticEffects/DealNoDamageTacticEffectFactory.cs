/*
 * Ignores every parameter and builds the no-damage effect from the tactic and effect type alone,
 * under the key "DealNoDamage".
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
	internal class DealNoDamageTacticEffectFactory : TacticEffectFactory
	{
		public DealNoDamageTacticEffectFactory(Game game)
			: base(game, "DealNoDamage")
		{
		}

		public override ITacticEffect Create(Tactic tactic, TacticEffectType effectType, IList<string> paramList)
		{
			return new DealNoDamageTacticEffect(Game, tactic, effectType);
		}
	}
}
