/*
 * Changes damage for all vessel types at once. When isAllySide is false, it adds Value percent of
 * the base damage to the modified damage. Using the base damage keeps several modifiers additive.
 */
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
	internal class DamageTakenModifierTacticEffect : TacticEffectWithValue, IDamageModifyingTacticEffect
	{
		public DamageTakenModifierTacticEffect(Game game, Tactic tactic, TacticEffectType effectType, float value)
			: base(game, "Combat.TacticEffect.DamageTakenModifier", tactic, effectType, value)
		{
		}

		public bool Modifier(bool isAllySide, Vessel vesselType, FleetStrength baseDamage, ref FleetStrength modifiedDamage)
		{
			if (!isAllySide)
			{
				// Example: Value -25 adds a quarter of the base damage with a negative sign,
				// lowering the damage.
				modifiedDamage = modifiedDamage + (baseDamage*PercentToFraction);
				return true;
			}
			return false;
		}

		public override float GetUtility(bool isAlly, Round.TacticUtilityForSide utility)
		{
			// Half the fraction of total end strength, negative for the ally side.
			return (isAlly ? -1 : 1)*PercentToFraction*utility.EndFleetStrength.Total*0.5f;
		}
	}
}
