/*
 * Trait named Sickly, drawn with its own image in the negative colour, that passes the negated
 * standard similarity approval to the Trait base.
 */
using System.Reflection;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys
{
	[Obfuscation(ApplyToMembers=false)]
	internal class Sickly : Trait
	{
		public
		Sickly(Game game) : base("Sickly", new SimpleImageRef("traitsickly", ColorLibrary.Negative), -TraitDom.StandardSimilarityApproval, 0f)
		{
		}
	}
}
