/*
 * Story node that produces the attack-on-target flag effect for a house. It builds the percentage
 * config with the node's TextKey as the config name and links a target star system. Get creates
 * the flag by that same TextKey and reads the linked target at the moment it is called.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator {
	internal class AttackOnTargetSystemModifierFlagEffectNode : SimpleFlagEffectWithAmountNode<House, AttackOnTargetSystemModifierFlagEffect, AttackOnTargetSystemModifierFlagEffect.EffectConfig> {
		private readonly Link<StarSystem> TargetSystemLink;

		public AttackOnTargetSystemModifierFlagEffectNode() : base(ModifierType.PercentageModifier) {
			AddFixedChild(TargetSystemLink=new Link<StarSystem>());
		}

		protected override AttackOnTargetSystemModifierFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript,
			float amount) {
			return new AttackOnTargetSystemModifierFlagEffect.EffectConfig(TextKey,reasonDescriptionScript,amount);
		}

		public override IFlagEffect Get(House house) {
			return AttackOnTargetSystemModifierFlagEffect.Get(Game, TextKey, house, TargetSystemLink.Get());
		}
	}
}
