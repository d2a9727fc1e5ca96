/*
 * Effect with no value whose utility is a fixed penalty or reward that depends on which side ends
 * stronger.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
	internal class RetreatTacticEffect : TacticEffect
	{
		public RetreatTacticEffect(Game game, Tactic tactic, TacticEffectType effectType)
			: base(game, "Combat.TacticEffect.Retreat", tactic, effectType)
		{
			
		}

		public override float GetUtility(bool isAlly, Round.TacticUtilityForSide utility)
		{
			if (isAlly)
			{
				// Zero when this side ends weaker than the enemy; otherwise -20 for the ally and
				// 20 for the enemy.
				return utility.EndFleetStrength < utility.EnemyEndFleetStrength ? 0f : -20f;
			}
			return utility.EndFleetStrength < utility.EnemyEndFleetStrength ? 0f : 20f;
		}
	}
}
