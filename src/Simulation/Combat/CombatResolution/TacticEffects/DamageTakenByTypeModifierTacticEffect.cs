/*
 * Raises damage for one vessel type. When isAllySide is false, it adds Value percent of the base
 * damage for that type to the running modified damage and leaves the other types untouched. It
 * reads the base damage rather than the modified damage, so several such effects add up rather
 * than compound.
 */
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
	internal class DamageTakenByTypeModifierTacticEffect : TacticEffectWithValueAndType, IDamageModifyingTacticEffect
	{
		public DamageTakenByTypeModifierTacticEffect(Game game, Tactic tactic, TacticEffectType effectType, float value, Vessel vesselType)
			: base(game, "Combat.TacticEffect.DamageTakenByTypeModifier", tactic, effectType, value, vesselType)
		{
		}

		/// <summary>
		/// Example: base bomber damage 100 and Value 20 add 20 to the bomber damage. A vessel type
		/// other than the three listed still returns true, with no change.
		/// </summary>
		public bool Modifier(bool isAllySide, Vessel vesselType, FleetStrength baseDamage, ref FleetStrength damage)
		{
			if (!isAllySide)
			{
				if (VesselType == Vessel.Bomber)
				{
					damage = new FleetStrength(damage.B + (baseDamage.B*PercentToFraction), damage.I, damage.F);
				}
				else if (VesselType == Vessel.Interceptor)
				{
					damage = new FleetStrength(damage.B, damage.I + (baseDamage.I*PercentToFraction), damage.F);
				}
				else if (VesselType == Vessel.Frigate)
				{
					damage = new FleetStrength(damage.B, damage.I, damage.F + (baseDamage.F*PercentToFraction));
				}
				return true;
			}
			return false;
		}

		public override float GetUtility(bool isAlly, Round.TacticUtilityForSide utility)
		{
			// Example: Value 20 and an end strength of 50 for this type give -5 for the ally side
			// and 5 for the enemy.
			return (isAlly ? -1 : 1)*PercentToFraction*utility.EndFleetStrength[this.VesselType]*0.5f;
		}
	}
}
