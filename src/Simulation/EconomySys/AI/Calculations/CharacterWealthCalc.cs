/*
 * A calculation-tree leaf that yields the Wealth of the character stored in the evaluation context
 * under a configurable key, "Actor" by default, so AI utility formulas can weigh it; GetName
 * labels the value with that character.
 */
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.EconomySys;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.AI.Calculations
{
	internal class CharacterWealthCalc
		: CalculationNode
	{
		private readonly string CharMKey;

		public CharacterWealthCalc(Game game, string charMKey = "Actor")
			: base ()
		{
			CharMKey = charMKey;
		}

		public override LazyText GetName (Dictionary<string, object> context)
		{
			return LazyText.Get ("Money of ", context.GetCharacter (CharMKey));
		}

		public override float GetValue (Dictionary<string, object> context)
		{
			var c = context.GetCharacter (CharMKey);
			// A context with no character under the key yields 0.
			if (c == null)
				return 0f;
			return c.Get<CharacterEconomy> ().Wealth;
		}
	}
}
