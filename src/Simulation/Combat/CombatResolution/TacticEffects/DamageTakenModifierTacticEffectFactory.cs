/*
 * Builds the all-types damage effect, taking the first parameter as a percentage parsed with the
 * invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Telmetra.StarDynasties.Engine.Simulation.Military;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
	internal class DamageTakenModifierTacticEffectFactory : TacticEffectFactory
	{
		public DamageTakenModifierTacticEffectFactory(Game game)
			: base(game, "DamageTakenModifier")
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
				// TryParse sets the value to 0 when the text fails to parse, so bad data gives a
				// zero effect rather than an exception.
				Single.TryParse(paramList[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out v);
			}
			return new DamageTakenModifierTacticEffect(Game, tactic, effectType, v);
		}
	}
}
