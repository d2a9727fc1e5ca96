/*
 * Tree calculation node giving a character's remaining personal fertility in years, looked up in
 * ChildrenDom. The character comes from the context under the given key, and the node labels
 * itself for display with the same character.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Marriage.AI.Calculations {
	class RemainingFertilityCalc : CalculationNode {
		readonly string CharMKey;
		private readonly ChildrenDom Children;

		public RemainingFertilityCalc(Game game, string charMKey) : base(charMKey) {
			CharMKey = charMKey;
			Children = game.Domains.Get<ChildrenDom>();
		}

		public override LazyText GetName(Dictionary<string, object> context) {
			return LazyText.Get("Remaining Fertility (yrs) of ", context.GetCharacter(CharMKey));
		}

		public override float GetValue(Dictionary<string, object> context) {
			// With no character under the key, the node yields 0 fertile years instead of calling
			// ChildrenDom.
			if(context.GetCharacter(CharMKey) == null)
				return 0;
			return Children.CalcPersonalFertilityYears(context.GetCharacter(CharMKey));
		}
	}
}
