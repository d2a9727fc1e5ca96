/*
 * Calculation-tree leaf with no child nodes that reads one character from the evaluation context,
 * under the key given at construction, and returns that character's general opinion from the
 * opinion domain; the display name gives the range as -1 to 1.
 */
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Text;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys
{
	internal class GeneralOpinionCalc : CalculationNode
	{
		private string CharMKey;
		private OpinionDom OpinionDom;

		public GeneralOpinionCalc(Game game, string charMKey) : base(game, new ICalculationNode[0])
		{
			CharMKey = charMKey;
			OpinionDom = Game.Domains.Get<OpinionDom>();
		}

		public override LazyText GetName(Dictionary<string, object> context)
		{
			return LazyText.Get("General Opinion of ", context.GetCharacter(CharMKey), " [-1..1]");
		}

		public override float GetValue(Dictionary<string, object> context)
		{
			var character = context.GetCharacter(CharMKey);
			// A missing character yields 0, the middle of that range, and the domain is not
			// called.
			return (character == null) ? 0 : OpinionDom.GetGeneralOpinion(character);
		}
	}
}
