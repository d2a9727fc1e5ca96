/*
 * Defines an effect that raises ally-side damage by a fraction of the base damage for every vessel
 * type, together with its one-number factory. Its AI score uses the side's total ending strength.
 */
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.Round;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using System.Collections.Generic;
using System.Globalization;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
	internal class DamageDealtModifierTacticEffect : TacticEffectWithValue, IDamageModifyingTacticEffect
	{
		public DamageDealtModifierTacticEffect(Game game, Tactic tactic, TacticEffectType effectType, float value)
				: base(game, "Combat.TacticEffect.DamageDealtModifier", tactic, effectType, value)
		{
		}

		public bool Modifier(bool isAllySide, Vessel vesselType, FleetStrength baseDamage, ref FleetStrength modifiedDamage)
		{
			// The vessel type is ignored, so any ally-side call is modified, and enemy-side calls
			// return false unchanged.
			if (isAllySide)
			{
				modifiedDamage = modifiedDamage + baseDamage * PercentToFraction;
				return true;
			}
			return false;
		}

		public override float GetUtility(bool isAlly, TacticUtilityForSide utility)
		{
			// For fraction 0.1 and a total ending strength of 200, the score is 10 for the ally
			// side and -10 for the other side.
			return (isAlly ? 1f : -1f) * PercentToFraction * utility.EndFleetStrength.Total * 0.5f;
		}
	}

	internal class DamageDealtModifierTacticEffectFactory : TacticEffectFactory
	{
		public DamageDealtModifierTacticEffectFactory(Game game)
				: base(game, "DamageDealtModifier")
		{
		}

		public override ITacticEffect Create(Tactic tactic, TacticEffectType effectType, IList<string> paramList)
		{
			float value;
			// No parameter gives 0, and an unparsable one also leaves 0 after TryParse.
			if (paramList.Count == 0)
				value = 0f;
			else
				float.TryParse(paramList[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
			return new DamageDealtModifierTacticEffect(Game, tactic, effectType, value);
		}
	}
}
