/*
 * Calculation-tree node whose value is the ChildList count of the character stored in the context
 * under the given key; its name reads "Num Children of" followed by that character.
 */
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.AI.Calculations
{
	class NumChildrenCalc : CalculationNode
	{
		private readonly string CharMKey;
		public NumChildrenCalc(string charMKey) : base(charMKey) { CharMKey = charMKey; }
		public override Text.LazyText GetName(Dictionary<string, object> context) => Text.LazyText.Get("Num Children of ", context.GetCharacter(CharMKey));
		public override float GetValue(Dictionary<string, object> context) => context.GetCharacter(CharMKey).ChildList.Count;
	}
}
