/*
 * Story-creator filter whose pass test is left entirely to the character's IsAdult extension. Its
 * description fragment is "an adult".
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Personal;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Personal.Creator
{
	/// <summary>
	/// Story-generator filter that passes only characters that count as adults.
	/// </summary>
	internal class IsAdultFilter : Filter<Character>
	{
		public override bool PassesFilter(Character character)
		{
			return character.IsAdult();
		}

		public override string GetDescriptionScript()
		{
			return "an adult";
		}
	}
}
