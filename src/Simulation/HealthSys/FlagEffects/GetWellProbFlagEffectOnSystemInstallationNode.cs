namespace Telmetra.StarDynasties.Engine.Simulation.HealthSys.FlagEffects
{
    using Telmetra.StarDynasties.Engine.Creator.Editor;
    using Telmetra.StarDynasties.Engine.Simulation.Flags;
    using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
    using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;
    using Telmetra.StarDynasties.Engine.Text;
    using Telmetra.StarDynasties.Engine.UI;

    /// <summary>
    /// Installation-bound variant whose reason text names the installation that grants the recovery
    /// modifier.
    /// </summary>
    internal class GetWellProbFlagEffectOnSystemInstallationNode : SimpleInstallationFlagEffectWithAmountNode<GetWellProbFlagEffectOnSystem, GetWellProbFlagEffectOnSystem.EffectConfig>
    {
        public GetWellProbFlagEffectOnSystemInstallationNode() 
            : base(ModifierType.PercentageModifier)
        {
            this.Icon = StaticIcon;
        }

        protected override GetWellProbFlagEffectOnSystem.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
        {
            // The incoming reason script is ignored; the reason is always the ranged installation
            // prefix plus the installation name.
            return new GetWellProbFlagEffectOnSystem.EffectConfig(GetConfigName(), Parameters.GetString("RangedInstallation.FlagReason") + " " + GetInstallationName(), amount);
        }

        public override IFlagEffect Get(StarSystem starSystem)
        {
            // Uses GetConfigName for both creating and fetching, so the two names stay in step.
            return GetWellProbFlagEffectOnSystem.Get(Game, GetConfigName(), starSystem);
        }

        private static readonly SimpleImageRef StaticIcon = new SimpleImageRef("stateill", ColorLibrary.Positive);
    }
}
