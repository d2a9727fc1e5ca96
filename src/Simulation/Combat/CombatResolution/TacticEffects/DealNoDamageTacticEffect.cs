/*
 * Marker effect with no value and no overrides; it only hands its text key, tactic and type to the
 * base.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
	internal class DealNoDamageTacticEffect : TacticEffect
	{
		public DealNoDamageTacticEffect(Game game, Tactic tactic, TacticEffectType effectType)
			: base(game, "Combat.TacticEffect.DealNoDamage", tactic, effectType)
		{
		}
	}
}
