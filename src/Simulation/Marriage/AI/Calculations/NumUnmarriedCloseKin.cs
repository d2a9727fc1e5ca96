/*
 * Tree calculation node that counts how many of a character's known acquaintances are marriageable
 * close kin within the same house. The character is read from the evaluation context under a
 * configurable key.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Marriage.AI.Calculations {
	using Engine.AI.CalculationTree;
	using Kinship;

	class NumUnmarriedCloseKin : CalculationNode {
		readonly string CharMKey;
		private readonly PersonalDom PersonalDom;
		private readonly KinshipDom KinshipDom;

		/// <summary>
		/// The key defaults to "Actor", so the node measures the acting character unless another
		/// key is given.
		/// </summary>
		public NumUnmarriedCloseKin(Game game, string charMKey = "Actor") : base(game) {
			CharMKey = charMKey;
			PersonalDom = Game.Domains.Get<PersonalDom>();
			KinshipDom = Game.Domains.Get<KinshipDom>();
		}

		public override float GetValue(Dictionary<string, object> context) {
			Character c = context.GetCharacter(CharMKey);
			// All three filters must pass: same house, marriageable and close kin. The integer
			// count is returned as a float for the calculation tree.
			return c.KnownCharacterList.Where(cm => cm.House == c.House && PersonalDom.CanBeMarried(cm) && KinshipDom.AreCloseKin(cm, c)).Count();
		}
	}
}
