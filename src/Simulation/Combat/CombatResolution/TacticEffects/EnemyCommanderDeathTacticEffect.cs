/*
 * Effect that scores itself on its raw value, not on fleet strength.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
	internal class EnemyCommanderDeathTacticEffect : TacticEffectWithValue
	{
		public EnemyCommanderDeathTacticEffect(Game game, Tactic tactic, TacticEffectType effectType, float value)
			: base(game, "Combat.TacticEffect.EnemyCommanderDeath", tactic, effectType, value)
		{
		}

		public override float GetUtility(bool isAlly, Round.TacticUtilityForSide utility)
		{
			// Example: Value 4 gives 2 for the ally side and -4 for the enemy.
			return (isAlly ? 0.5f : -1f)*Value;
		}
	}
}
