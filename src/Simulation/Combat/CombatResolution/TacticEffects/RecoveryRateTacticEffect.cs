/*
 * Effect that scales its percentage by how much a side's strength changed over the combat.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
	internal class RecoveryRateTacticEffect : TacticEffectWithValue
	{
		public RecoveryRateTacticEffect(Game game, Tactic tactic, TacticEffectType effectType, float value)
			: base(game, "Combat.TacticEffect.RecoveryRate", tactic, effectType, value)
		{
		}

		public override float GetUtility(bool isAlly, Round.TacticUtilityForSide utility)
		{
			// Example: if strength totals change by -40 and Value is 50, the ally side scores -10
			// and the enemy 5.
			return (isAlly ? 1f : -0.5f)*PercentToFraction*(utility.EndFleetStrength - utility.StartFleetStrength).Total*0.5f;
		}
	}
}
