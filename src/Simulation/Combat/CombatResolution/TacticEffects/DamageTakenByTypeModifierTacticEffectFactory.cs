/*
 * Builds the by-type damage effect from its parameters. The first parameter is a percentage,
 * parsed with the invariant culture and allowing thousands separators. A missing or unparsable
 * first parameter gives 0. The second parameter names the vessel type, and Bomber is used when it
 * is missing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telmetra.StarDynasties.Engine.Simulation.Military;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
	internal class DamageTakenByTypeModifierTacticEffectFactory : TacticEffectFactory
	{
		public DamageTakenByTypeModifierTacticEffectFactory(Game game)
			: base(game, "DamageTakenByType")
		{
		}

		public override ITacticEffect Create(Tactic tactic, TacticEffectType effectType, IList<string> paramList)
		{
			float v;
			if (paramList.Count < 1)
			{
				v = 0f;
			}
			else
			{
				Single.TryParse(paramList[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out v);
			}

			Vessel vType = Vessel.Bomber;
			if (paramList.Count >= 2)
			{
				try
				{
					// Any parse exception is swallowed, so an unknown or wrongly cased name leaves
					// Bomber. A numeric string is accepted as an enum value, even an undefined
					// one.
					vType = (Vessel)Enum.Parse(typeof(Vessel), paramList[1]);
				}
				catch
				{
				}
			}
			return new DamageTakenByTypeModifierTacticEffect(Game, tactic, effectType, v, vType);
		}
	}
}
