/*
 * Effect that carries a percentage and scores itself against the enemy's end strength.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
	internal class DirectDamageTacticEffect : TacticEffectWithValue
	{
		public DirectDamageTacticEffect(Game game, Tactic tactic, TacticEffectType effectType, float value)
			: base(game, "Combat.TacticEffect.DirectDamage", tactic, effectType, value)
		{
		}

		public override float GetUtility(bool isAlly, Round.TacticUtilityForSide utility)
		{
			// Example: Value 10 and an enemy end total of 200 give 10 for the ally side and -10
			// for the enemy.
			return (isAlly ? 1 : -1)*PercentToFraction*utility.EnemyEndFleetStrength.Total*0.5f;
		}
	}
}
