/*
 * Marker effect with no value; its type is fixed to Uncounterable whatever the tactic data
 * supplies.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
	internal class OnlyIfAttackerTacticEffect : TacticEffect
	{
		public OnlyIfAttackerTacticEffect(Game game, Tactic tactic)
			: base(game, "Combat.TacticEffect.OnlyIfAttacker", tactic, TacticEffectType.Uncounterable)
		{
		}
	}
}
