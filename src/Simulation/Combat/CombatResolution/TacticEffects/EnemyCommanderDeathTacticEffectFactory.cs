/*
 * Reads the first parameter as a number in the invariant culture, with thousands separators
 * allowed, so "1,000" becomes 1000. An empty list gives 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
	/// <summary>
	/// Registered under "EnemyCommanderDeath"; builds an EnemyCommanderDeathTacticEffect.
	/// </summary>
	internal class EnemyCommanderDeathTacticEffectFactory : TacticEffectFactory
	{
		public EnemyCommanderDeathTacticEffectFactory(Game game)
			: base(game, "EnemyCommanderDeath")
		{
		}

		public override ITacticEffect Create(Tactic tactic, TacticEffectType effectType, IList<string> paramList)
		{
			float v;
			if (paramList.Count == 0)
			{
				v = 0f;
			}
			else
			{
				// Unparsable text also gives 0, because TryParse zeroes its output on failure.
				Single.TryParse(paramList[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out v);
			}
			return new EnemyCommanderDeathTacticEffect(Game, tactic, effectType, v);
		}
	}
}
