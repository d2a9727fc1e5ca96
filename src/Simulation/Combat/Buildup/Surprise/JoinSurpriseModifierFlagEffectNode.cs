/*
 * Provides two story nodes that create JoinSurpriseModifierFlagEffect for a star system. Both pass
 * ModifierType.PercentageModifier to their base. The plain node names its config by TextKey. The
 * installation node names it by GetConfigName() and shows a fixed positive icon. In each node,
 * GetConfig and Get use the same name source, so a config that is built and an effect that is
 * fetched refer to the same entry.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Installations;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.Surprise
{
    class JoinSurpriseModifierFlagEffectNode : SimpleFlagEffectWithAmountNode<StarSystem, JoinSurpriseModifierFlagEffect, JoinSurpriseModifierFlagEffect.EffectConfig>
    {
        public JoinSurpriseModifierFlagEffectNode() : base(ModifierType.PercentageModifier)
        {
        }

        protected override JoinSurpriseModifierFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            return new JoinSurpriseModifierFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount: amount);
        }
        public override IFlagEffect Get(StarSystem starSystem)
        {
            return JoinSurpriseModifierFlagEffect.Get(Game, TextKey, starSystem);
        }
    }

    class JoinSurpriseModifierInstallationFlagEffectNode : SimpleInstallationFlagEffectWithAmountNode<JoinSurpriseModifierFlagEffect, JoinSurpriseModifierFlagEffect.EffectConfig>
    {
        /// <summary>
        /// Static, so every installation node shares one image reference rather than building its
        /// own.
        /// </summary>
        private static readonly SimpleImageRef StaticIcon = new SimpleImageRef("assignment_hidefleet", ColorLibrary.Positive);

        public JoinSurpriseModifierInstallationFlagEffectNode() : base(ModifierType.PercentageModifier)
        {
            Icon = StaticIcon;
        }

        protected override JoinSurpriseModifierFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            // Uses GetConfigName() rather than TextKey, unlike the plain node. Get below must use
            // the same name.
            return new JoinSurpriseModifierFlagEffect.EffectConfig(GetConfigName(), reasonDescriptionScript, amount: amount);
        }

        public override IFlagEffect Get(StarSystem starSystem)
        {
            return JoinSurpriseModifierFlagEffect.Get(Game, GetConfigName(), starSystem);
        }
    }
}
