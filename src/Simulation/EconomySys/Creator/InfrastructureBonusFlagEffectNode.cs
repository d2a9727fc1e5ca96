/*
 * Node that builds infrastructure bonus effects named by its TextKey. It is hidden from the editor
 * and, unlike the other nodes here, passes no modifier type to its base constructor.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
	[HideFromEditor]
	internal class InfrastructureBonusFlagEffectNode : SimpleFlagEffectWithAmountNode<StarSystem, InfrastructureBonusFlagEffect, InfrastructureBonusFlagEffect.EffectConfig>
	{
		protected override InfrastructureBonusFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
		{
			return new InfrastructureBonusFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount);
		}

		public override IFlagEffect Get(StarSystem starSystem)
		{
			return InfrastructureBonusFlagEffect.Get(Game, TextKey, starSystem);
		}
	}
}
