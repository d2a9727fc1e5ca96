/*
 * Creator node for a ranged installation that grants expedition points to star systems, shown with
 * ExpeditionsDom.EPIcon.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.Expeditions
{
    internal class ExpeditionPointsInstallationFlagEffectNode : SimpleInstallationFlagEffectWithAmountNode<ExpeditionPointsFlagEffect, ExpeditionPointsFlagEffect.EffectConfig>
    {
        public ExpeditionPointsInstallationFlagEffectNode() : base(ModifierType.SimpleModifier)
        {
            IsRanged = true;
            Icon = ExpeditionsDom.EPIcon;
        }

        /// <summary>
        /// The reason text is the ranged-installation prefix, a space and the installation name.
        /// The config name comes from GetConfigName, the same name Get uses to build the effect for
        /// a system.
        /// </summary>
        protected override ExpeditionPointsFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            return new ExpeditionPointsFlagEffect.EffectConfig(GetConfigName(), Parameters.GetString("RangedInstallation.FlagReason")+" "+GetInstallationName(), amount);
        }

        public override IFlagEffect Get(StarSystem starSystem)
        {
            return ExpeditionPointsFlagEffect.Get(Game, GetConfigName(), starSystem);
        }
    }
}
