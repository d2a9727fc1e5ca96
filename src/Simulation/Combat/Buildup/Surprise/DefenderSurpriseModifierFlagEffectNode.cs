/*
 * A story-creator node that produces DefenderSurpriseModifierFlagEffect instances for a house. A
 * fixed child link supplies the target star system, and TextKey serves as the config name.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.Surprise
{
	class DefenderSurpriseModifierFlagEffectNode : SimpleFlagEffectWithAmountNode<House, DefenderSurpriseModifierFlagEffect, DefenderSurpriseModifierFlagEffect.EffectConfig>
	{
		private Link<StarSystem> TargetSystemLink;

		public DefenderSurpriseModifierFlagEffectNode()
		{
			// The link is registered as a fixed child so the creator tree manages and fills it.
			AddFixedChild(TargetSystemLink = new Link<StarSystem>(null, false));
		}

		protected override DefenderSurpriseModifierFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
		{
			return new DefenderSurpriseModifierFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount);
		}

		public override IFlagEffect Get(House house)
		{
			// The link is resolved on every call, so each effect gets the system that is current
			// at that moment.
			return DefenderSurpriseModifierFlagEffect.Get(this.Game, TextKey, house, TargetSystemLink.Get());
		}
	}
}
