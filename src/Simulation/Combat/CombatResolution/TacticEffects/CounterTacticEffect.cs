/*
 * Defines an effect that names the effect type it counters while being Uncounterable itself,
 * together with the factory that makes it.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
	internal class CounterTacticEffect : TacticEffect
	{
		public readonly TacticEffectType CounteredType;

		public CounterTacticEffect(Game game, Tactic tactic, TacticEffectType counteredType)
				: base(game, "Combat.TacticEffect.Counter", tactic, TacticEffectType.Uncounterable)
		{
			CounteredType = counteredType;
		}

		protected override void PopulateForText(Dictionary<string, object> textDictionary)
		{
			base.PopulateForText(textDictionary);
			// The countered type's label element, which is null for Uncounterable, is set with the
			// indexer after the base "Context" entry.
			textDictionary["CounteredType"] = ElementTextMap[CounteredType];
		}
	}

	internal class CounterTacticEffectFactory : TacticEffectFactory
	{
		public CounterTacticEffectFactory(Game game)
				: base(game, "Counter")
		{
		}

		public override ITacticEffect Create(Tactic tactic, TacticEffectType effectType, IList<string> paramList)
		{
			// The parameters are ignored; the effect type given for this entry becomes the
			// countered type, while the effect itself is always Uncounterable.
			return new CounterTacticEffect(Game, tactic, effectType);
		}
	}
}
