namespace Telmetra.StarDynasties.Engine.Simulation.Installations.Creator.Effects
{
    using Telmetra.StarDynasties.Engine.Creator.Editor;
    using Telmetra.StarDynasties.Engine.Creator.Story;
    using Telmetra.StarDynasties.Engine.Creator.Story.Context;
    using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
    using Telmetra.StarDynasties.Engine.Memory.Collections;

    /// <summary>
    /// Repairs the named installation in every linked star system, routing through the
    /// emotion-aware repair so the blamed character is involved.
    /// </summary>
    internal class DoInstallationRepairEffect : StoryNodeEffect
    {
        private readonly StoryStringNode InstallationBlueprintIDNode;
        private readonly ListLink<StarSystem> StarSystemListLink;
        private readonly Link<Character> BlamedCharacterLink;
        private InstallationsDom InstallationsDom;

        public DoInstallationRepairEffect() : base()
        {
            AddFixedChild(InstallationBlueprintIDNode = new StoryStringNode(StringPropertySize.Small, false, "Installation ID"));
            AddFixedChild(StarSystemListLink = new ListLink<StarSystem>(null));
            AddFixedChild(BlamedCharacterLink = new Link<Character>("Blamed Character", true));
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();

            if (Game != null)
                InstallationsDom = Game.Domains.Get<InstallationsDom>();
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            using (PooledList<StarSystem> starSystems = PooledList<StarSystem>.Get(4))
            {
                StarSystemListLink.Get(starSystems);

                // Each system is handled on its own; a system lacking the component or
                // installation is skipped, not an error.
                for (int i = 0; i < starSystems.Count; i++)
                {
                    StarInstallations installations = starSystems[i].Get<StarInstallations>();
                    if (installations != null)
                    {
                        Installation installation = installations.GetInstallation(InstallationBlueprintIDNode.GetValue());
                        if (installation != null)
                            InstallationsDom.RepairAbandon.RepairWithEmotion(update, installation, BlamedCharacterLink.Get(), true, true);
                    }
                }
            }
        }

        public override string GetDescriptionScript()
        {
            // Null when the ID matches no blueprint, leaving the effect undescribed.
            InstallationBlueprintElement blueprint = InstallationsDom.Blueprints.GetBlueprint(InstallationBlueprintIDNode.GetValue());

            if (blueprint != null)
                return Parameters.Format("Prediction.Effect.DoInstallationRepair",
                    "Installation", blueprint.InstallationName,
                    "StarSystemList", StarSystemListLink.GetDescriptionScript());
                
            return null;
        }
    }
}
