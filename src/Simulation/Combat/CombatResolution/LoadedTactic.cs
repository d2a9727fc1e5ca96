/*
 * Builds a tactic from game parameters keyed by its name. The name plus ".TacticEffects" gives a
 * text list of effects, each created through a factory looked up by effect name, and the name plus
 * ".Level" gives the level. Effect text is ';'-separated entries of the form Name(params), with
 * ','-separated params and an optional leading counterability value.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects;
using Telmetra.StarDynasties.Engine.Utility;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution
{
	class LoadedTactic : Tactic
	{
		static readonly CachedStringOperation NameToEffectsKey = new CachedStringOperation(s => s + ".TacticEffects");
		static readonly CachedStringOperation NameToLevelKey = new CachedStringOperation(s => s + ".Level");

		/// <summary>
		/// For example, "A(Uncounterable,5);B" splits into "A(Uncounterable,5)" and "B". Splitting
		/// on parentheses gives name "A" with params "Uncounterable,5", and name "B" with null
		/// params.
		/// </summary>
		public LoadedTactic(Game game, Dictionary<string, TacticEffectFactory> tacticEffectFactoryMap, string name) : base(game, name)
		{
			var effectsStr = Parameters.GetString(NameToEffectsKey.Map(Name));
			if (!string.IsNullOrEmpty(effectsStr))
			{
				var effects = effectsStr.Split(EffectDelimiters);
				for (int ieffect = 0; ieffect < effects.Length; ieffect++)
				{
					var effectDef = effects[ieffect].Split(EffectDefDelimiters);
					if (effectDef.Length > 0)
					{
						Add(CreateEffect(tacticEffectFactoryMap, this, effectDef[0], effectDef.Length == 1 ? null : effectDef[1]));
					}
				}
			}

			Level = Parameters.GetInt(NameToLevelKey.Map(Name));
		}

		ITacticEffect CreateEffect(Dictionary<string, TacticEffectFactory> tacticEffectFactoryMap, Tactic tactic, string effectName, string effectParams)
		{
			// An effect name missing from the map yields null, which the constructor still passes
			// to Add.
			if (tacticEffectFactoryMap.TryGetValue(effectName, out var factory))
			{
				IList<string> list = string.IsNullOrEmpty(effectParams)
					? (IList<string>)MemoryHelper.EmptyList<string>()
					: new List<string>(effectParams.Split(EffectParamDelimiters));

				var counterableFirstParam = TacticEffectType.Uncounterable;
				if (list.Count > 0)
				{
					// If the first param parses as a TacticEffectType, it is removed and used;
					// otherwise it stays in the list and the effect is Uncounterable. With no
					// params, the shared empty list is never modified.
					if (!FrameworkExtensions.TryParse(list[0], out counterableFirstParam))
						counterableFirstParam = TacticEffectType.Uncounterable;
					else
						list.RemoveAt(0);
				}

				return factory.Create(tactic, counterableFirstParam, list);
			}
			return null;
		}

		static readonly char[] EffectDelimiters = new char[] { ';' };
		static readonly char[] EffectDefDelimiters = new char[] { '(', ')' };
		static readonly char[] EffectParamDelimiters = new char[] { ',' };
	}
}
