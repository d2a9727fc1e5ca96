/*
 * Story node that lets an installation apply the ruling-house size limit flag to its star system,
 * shown with a large-house icon in the positive color.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Flags
{
    internal class RulingHouseSizeLimitInstallationFlagEffectNode : SimpleInstallationFlagEffectWithAmountNode<RulingHouseSizeLimitFlagEffect, RulingHouseSizeLimitFlagEffect.EffectConfig>
    {
        public RulingHouseSizeLimitInstallationFlagEffectNode()
            : base(ModifierType.SimpleModifier)
        {
            Icon = StaticIcon;
        }

        protected override RulingHouseSizeLimitFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            // The reason text passed in is not used; the installation's name takes its place, and
            // the config is named by GetConfigName.
            return new RulingHouseSizeLimitFlagEffect.EffectConfig(GetConfigName(), GetInstallationName(), amount);
        }

        public override IFlagEffect Get(StarSystem starSystem)
        {
            // Effects are fetched by the same GetConfigName value used to name the configs.
            return RulingHouseSizeLimitFlagEffect.Get(Game, GetConfigName(), starSystem);
        }

        /// <summary>
        /// Static, so every node of this type shares one icon reference.
        /// </summary>
        private static readonly SimpleImageRef StaticIcon = new SimpleImageRef("icon_houselarge", ColorLibrary.Positive);
    }
}
