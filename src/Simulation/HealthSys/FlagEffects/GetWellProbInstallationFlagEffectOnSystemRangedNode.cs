/*
 * Creator node for a ranged installation that applies a GetWellProbFlagEffectOnSystemRanged to
 * star systems. The effect acts as a percentage modifier and is shown with a positive-colored
 * icon.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Installations;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys.FlagEffects
{
    internal class GetWellProbInstallationFlagEffectOnSystemRangedNode : SimpleRangedInstallationFlagEffectWithAmountNode<GetWellProbFlagEffectOnSystemRanged, GetWellProbFlagEffectOnSystemRanged.EffectConfig>
    {
        private static readonly SimpleImageRef StaticIcon = new SimpleImageRef("stateill", ColorLibrary.Positive);

        public GetWellProbInstallationFlagEffectOnSystemRangedNode()
            : base(ModifierType.PercentageModifier)
        {
            IsRanged = true;
            Icon = StaticIcon;
        }

        /// <summary>
        /// Builds the config under GetConfigName, passing the range through, with a reason text
        /// made of the ranged-installation prefix, a space and the installation name. Get uses the
        /// same config name to create the effect for a system.
        /// </summary>
        protected override GetWellProbFlagEffectOnSystemRanged.EffectConfig GetConfig(string reasonDescriptionScript, float amount, int range)
        {
            return new GetWellProbFlagEffectOnSystemRanged.EffectConfig(GetConfigName(), Parameters.GetString("RangedInstallation.FlagReason")+" "+GetInstallationName(), amount, range);
        }

        public override IFlagEffect Get(StarSystem starSystem)
        {
            return GetWellProbFlagEffectOnSystemRanged.Get(Game, GetConfigName(), starSystem);
        }
    }
}
