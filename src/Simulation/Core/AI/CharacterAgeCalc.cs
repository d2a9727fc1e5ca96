/*
 * Calculation node that returns a character's age in years. The character is read from the context
 * under the key given at construction ("Actor" by default), and the PersonalDom fetched once from
 * the game computes the age.
 */
#region

using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Text;

#endregion

namespace Telmetra.StarDynasties.Engine.Simulation.Core.AI {
	internal class CharacterAgeCalc : CalculationNode {
		private readonly string CharMKey;
		private readonly PersonalDom Personal;
		public CharacterAgeCalc(Game game, string charMKey = "Actor") :  base() {
			CharMKey = charMKey;
			Personal = game.Domains.Get<PersonalDom>();
		}

		/// <summary>
		/// Unlike the size nodes, the label carries the character looked up in the context, not the
		/// key string.
		/// </summary>
		public override LazyText GetName(Dictionary<string, object> context) {
			return LazyText.Get("Age In Years of ",context.GetCharacter(CharMKey));
		}

		public override float GetValue(Dictionary<string, object> context) {
			return Personal.GetAgeInYears(context.GetCharacter(CharMKey));
		}
	}
}
