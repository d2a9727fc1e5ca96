namespace Telmetra.StarDynasties.Engine.Simulation.Installations.Creator.Effects
{
    using Telmetra.StarDynasties.Engine.Creator.Editor;
    using Telmetra.StarDynasties.Engine.Creator.Story;
    using Telmetra.StarDynasties.Engine.Creator.Story.Context;
    using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
    using Telmetra.StarDynasties.Engine.Memory.Collections;

    /// <summary>
    /// Adds one installation of the given blueprint to every linked star system, functional or not
    /// as the checkbox says.
    /// </summary>
    internal class AddInstallationEffect : StoryNodeEffect
    {
        private readonly StoryStringNode InstallationBlueprintIDNode;
        private readonly ListLink<StarSystem> StarSystemListLink;
        private readonly StoryBoolNode IsFunctionalNode;
        private InstallationsDom InstallationsDom;

        public AddInstallationEffect() : base()
        {
            AddFixedChild(InstallationBlueprintIDNode = new StoryStringNode(StringPropertySize.Small, false, "Installation ID"));
            AddFixedChild(StarSystemListLink = new ListLink<StarSystem>(null));
            AddFixedChild(IsFunctionalNode = new StoryBoolNode("Is Functional", null));
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();

            if (Game != null)
                InstallationsDom = Game.Domains.Get<InstallationsDom>();
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            // The pooled list is returned on dispose; an empty link leaves the loop with nothing
            // to do.
            using (PooledList<StarSystem> starSystems = PooledList<StarSystem>.Get(4))
            {
                StarSystemListLink.Get(starSystems);

                for (int i = 0; i < starSystems.Count; i++)
                {
                    // Systems with no installations component are skipped silently.
                    StarInstallations installations = starSystems[i].Get<StarInstallations>();
                    if (installations != null)
                    {
                        // No existence check is made here, so what happens on a duplicate
                        // blueprint is up to AddInstallation.
                        installations.AddInstallation(InstallationBlueprintIDNode.GetValue(), IsFunctionalNode.IsChecked);
                    }
                }
            }
        }

        public override string GetDescriptionScript()
        {
            InstallationBlueprintElement blueprint = InstallationsDom.Blueprints.GetBlueprint(InstallationBlueprintIDNode.GetValue());

            if (blueprint != null)
            {
                // The list is filled only so the effect text can be built against the first linked
                // system.
                using (PooledList<StarSystem> starSystems = PooledList<StarSystem>.Get(32))
                {
                    StarSystemListLink.Get(starSystems);

                    // starSystems[0] needs at least one linked system; an empty link gives no
                    // description.
                    if (starSystems.Count == 0)
                        return null;

                    return Parameters.Format("Prediction.Effect.AddInstallation",
                        "Installation", blueprint.InstallationName,
                        "StarSystemList", StarSystemListLink.GetDescriptionScript(),
                        "Effects", PredictionTextHelper.Indent(blueprint.GetEffectsDescriptionShort(starSystems[0], true).ToString()));
                }
            }
            else
            {
                return null;
            }
        }
    }
}
