/*
 * Sexual-preference traits form one group with a null frequency of 0.95, while Gay and Bisexual
 * each take 0.025, so the three values sum to 1. Neither trait has an opposite or a skill bonus,
 * and both approval values are zero.
 */
using System.Reflection;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Traits.Core
{
	class SexualPreferenceTraitGroup : TraitGroup
	{
		public SexualPreferenceTraitGroup() : base
		(
			nullFrequency: 0.95,
			traits: new Trait[]
			{
				new Gay(),
				new Bisexual()
			})
		{
		}
	}

	[Obfuscation(Exclude = true, ApplyToMembers = false)]
	class Gay: Trait
	{
		public Gay() : base
		(
			name: "Gay",
			image: new SimpleImageRef("traitgay", ColorLibrary.Purple),
			frequencyInGroup: 0.025,
			approvalNone: 0,
			approvalSame: 0
		)
		{

		}
	}

	[Obfuscation(Exclude = true, ApplyToMembers = false)]
	class Bisexual : Trait
	{
		public Bisexual() : base
		(
			name: "Bisexual",
			image: new SimpleImageRef("traitbisexual", ColorLibrary.Purple),
			frequencyInGroup: 0.025,
			approvalNone: 0,
			approvalSame: 0
		)
		{

		}
	}

}
