/*
 * Holds a value with no overrides; the base supplies its text, including that value.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
	internal class RollRangeTacticEffect : TacticEffectWithValue
	{
		public RollRangeTacticEffect(Game game, Tactic tactic, TacticEffectType effectType, float value)
			: base(game, "Combat.TacticEffect.RollRange", tactic, effectType, value)
		{
		}
	}
}
