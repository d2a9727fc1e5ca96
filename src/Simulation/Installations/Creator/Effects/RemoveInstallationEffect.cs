namespace Telmetra.StarDynasties.Engine.Simulation.Installations.Creator.Effects
{
    using Telmetra.StarDynasties.Engine.Creator.Editor;
    using Telmetra.StarDynasties.Engine.Creator.Story;
    using Telmetra.StarDynasties.Engine.Creator.Story.Context;
    using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
    using Telmetra.StarDynasties.Engine.Memory.Collections;

    /// <summary>
    /// Removes the named installation from every linked star system that has it.
    /// </summary>
    internal class RemoveInstallationEffect : StoryNodeEffect
    {
        private readonly StoryStringNode InstallationBlueprintIDNode;
        private readonly ListLink<StarSystem> StarSystemListLink;
        private InstallationsDom InstallationsDom;

        public RemoveInstallationEffect() : base()
        {
            AddFixedChild(InstallationBlueprintIDNode = new StoryStringNode(StringPropertySize.Small, false, "Installation ID"));
            AddFixedChild(StarSystemListLink = new ListLink<StarSystem>(null));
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

                for (int i = 0; i < starSystems.Count; i++)
                {
                    StarInstallations installations = starSystems[i].Get<StarInstallations>();
                    if (installations != null)
                    {
                        // Systems without the installation are skipped; no CanRemoveInstallation
                        // check is made here, unlike the matching filter.
                        Installation installation = installations.GetInstallation(InstallationBlueprintIDNode.GetValue());
                        if (installation != null)
                            installations.RemoveInstallation(installation);
                    }
                }
            }
        }

        public override string GetDescriptionScript()
        {
            // Null when the ID matches no blueprint.
            InstallationBlueprintElement blueprint = InstallationsDom.Blueprints.GetBlueprint(InstallationBlueprintIDNode.GetValue());

            if (blueprint != null)
                return Parameters.Format("Prediction.Effect.RemoveInstallation",
                    "Installation", blueprint.InstallationName,
                    "StarSystemList", StarSystemListLink.GetDescriptionScript());
                
            return null;
        }
    }
}
