/*
 * After damage, changes the infrastructure level of the economy at the combat's star system by the
 * effect's value.
 */
using Telmetra.StarDynasties.Engine.EconomySys;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
	internal class EconomyDamageTacticEffect : TacticEffectWithValue, IPostDamageTacticEffect
	{
		public EconomyDamageTacticEffect(Game game, Tactic tactic, TacticEffectType effectType, float value)
			: base(game, "Combat.TacticEffect.EconomyDamage", tactic, effectType, value)
		{
		}

		public void Do(Logic.CombatPlanForSide plan)
		{
			StarEconomy econ = plan.CombatContext.StarSystem.Get<StarEconomy>();
			// The cast truncates toward zero, so 2.9 adds 2 and -2.9 adds -2.
			econ.AddInfrastructureLevel((int) Value);
		}
	}
}
