/*
 * Defines a valued effect whose AI score counts against its own side and for the other side,
 * together with the factory that reads its single number from the parameter list.
 */
using System.Collections.Generic;
using System.Globalization;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
	internal class CommanderDeathTacticEffect : TacticEffectWithValue
	{
		public CommanderDeathTacticEffect(Game game, Tactic tactic, TacticEffectType effectType, float value)
				: base(game, "Combat.TacticEffect.CommanderDeath", tactic, effectType, value)
		{
		}

		public override float GetUtility(bool isAlly, Round.TacticUtilityForSide utility)
		{
			// For value 0.2 this scores -0.2 for the ally side and 0.1 for the enemy side.
			return (isAlly ? -1f : 0.5f) * Value;
		}
	}

	internal class CommanderDeathTacticEffectFactory : TacticEffectFactory
	{
		public CommanderDeathTacticEffectFactory(Game game)
				: base(game, "CommanderDeath")
		{
		}

		public override ITacticEffect Create(Tactic tactic, TacticEffectType effectType, IList<string> paramList)
		{
			float value;
			// No parameter gives 0, and an unparsable one also leaves 0 because TryParse sets the
			// out value to 0 on failure. Parsing uses the invariant culture with thousands
			// separators allowed, so "1,000.5" reads as 1000.5.
			if (paramList.Count == 0)
				value = 0f;
			else
				float.TryParse(paramList[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
			return new CommanderDeathTacticEffect(Game, tactic, effectType, value);
		}
	}
}
