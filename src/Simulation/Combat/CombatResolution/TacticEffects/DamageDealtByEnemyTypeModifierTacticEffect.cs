/*
 * Defines an effect that raises damage by a fraction of the base damage for one vessel type, but
 * only when the call is not for the ally side. Its factory reads the fraction and the vessel type
 * from the parameters. The AI score weighs the fraction by the enemy's ending strength of that
 * type.
 */
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.Round;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using System.Collections.Generic;
using System.Globalization;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
	internal class DamageDealtByEnemyTypeModifierTacticEffect : TacticEffectWithValueAndType, IDamageModifyingTacticEffect
	{
		public DamageDealtByEnemyTypeModifierTacticEffect(Game game, Tactic tactic, TacticEffectType effectType, float value, Vessel vesselType)
				: base(game, "Combat.TacticEffect.DamageDealtByEnemyTypeModifier", tactic, effectType, value, vesselType)
		{
		}

		public bool Modifier(bool isAllySide, Vessel vesselType, FleetStrength baseDamage, ref FleetStrength damage)
		{
			// Applies only when isAllySide is false and the vessel type matches; otherwise the
			// damage is left unchanged and false is returned.
			if (!isAllySide && vesselType == this.VesselType)
			{
				// The bonus is added to the base and does not compound. With base 100, current 100
				// and fraction 0.2, the result is 120; a second effect of 0.1 then gives 130, not
				// 132.
				damage = damage + baseDamage * PercentToFraction;
				return true;
			}
			return false;
		}

		public override float GetUtility(bool isAlly, TacticUtilityForSide utility)
		{
			// For fraction 0.2 and an enemy ending strength of 50 in that type, the score is 5 for
			// the enemy side and -5 for the ally side.
			return (isAlly ? -1f : 1f) * PercentToFraction * utility.EnemyEndFleetStrength[VesselType] * 0.5f;
		}
	}

	internal class DamageDealtByEnemyTypeModifierTacticEffectFactory : TacticEffectFactory
	{
		public DamageDealtByEnemyTypeModifierTacticEffectFactory(Game game)
				: base(game, "DamageDealtByEnemyType")
		{
		}

		public override ITacticEffect Create(Tactic tactic, TacticEffectType effectType, IList<string> paramList)
		{
			float percentToFraction;
			// A missing fraction gives 0, and an unparsable one leaves 0 after TryParse.
			if (paramList.Count < 1)
				percentToFraction = 0f;
			else
				float.TryParse(paramList[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out percentToFraction);
			// Bomber is used when the type is missing or cannot be parsed. Enum.Parse is
			// case-sensitive here and also accepts numeric strings, and any exception it throws is
			// swallowed.
			Vessel vesselType = Vessel.Bomber;
			if (paramList.Count >= 2)
			{
				try
				{
					vesselType = (Vessel)System.Enum.Parse(typeof(Vessel), paramList[1]);
				}
				catch
				{ }
			}
			return new DamageDealtByEnemyTypeModifierTacticEffect(Game, tactic, effectType, percentToFraction, vesselType);
		}
	}
}
