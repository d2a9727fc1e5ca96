/*
 * Defines an effect that raises damage by a fraction of the base damage for one vessel type, on
 * the ally side only. Its factory reads the fraction and the vessel type from the parameters. The
 * AI score weighs the fraction by the side's own ending strength of that type.
 */
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.Round;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using System.Collections.Generic;
using System.Globalization;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
	internal class DamageDealtByTypeModifierTacticEffect : TacticEffectWithValueAndType, IDamageModifyingTacticEffect
	{
		public DamageDealtByTypeModifierTacticEffect(Game game, Tactic tactic, TacticEffectType effectType, float value, Vessel vesselType)
				: base(game, "Combat.TacticEffect.DamageDealtByTypeModifier", tactic, effectType, value, vesselType)
		{
		}

		public bool Modifier(bool isAllySide, Vessel vesselType, FleetStrength baseDamage, ref FleetStrength damage)
		{
			// Applies only to ally-side calls with a matching vessel type; any other call leaves
			// the damage unchanged and returns false.
			if (isAllySide && vesselType == this.VesselType)
			{
				// The bonus is added to the base. For example, base 80 with fraction 0.25 adds 20
				// to whatever the damage already is.
				damage = damage + baseDamage * PercentToFraction;
				return true;
			}
			return false;
		}

		public override float GetUtility(bool isAlly, TacticUtilityForSide utility)
		{
			// For fraction 0.25 and an own ending strength of 40 in that type, the score is 5 for
			// the ally side and -5 for the other side.
			return (isAlly ? 1f : -1f) * PercentToFraction * utility.EndFleetStrength[VesselType] * 0.5f;
		}
	}

	internal class DamageDealtByTypeModifierTacticEffectFactory : TacticEffectFactory
	{
		public DamageDealtByTypeModifierTacticEffectFactory(Game game)
				: base(game, "DamageDealtByType")
		{
		}

		public override ITacticEffect Create(Tactic tactic, TacticEffectType effectType, IList<string> paramList)
		{
			float percentToFraction;
			// A missing or unparsable fraction leaves 0.
			if (paramList.Count < 1)
				percentToFraction = 0f;
			else
				float.TryParse(paramList[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out percentToFraction);
			// Bomber is used when the type is missing or unparsable, because Enum.Parse exceptions
			// are swallowed.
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
			return new DamageDealtByTypeModifierTacticEffect(Game, tactic, effectType, percentToFraction, vesselType);
		}
	}
}
