namespace Telmetra.StarDynasties.Engine.Simulation.Installations.Creator.Effects
{
    using Telmetra.StarDynasties.Engine.Creator.Editor;
    using Telmetra.StarDynasties.Engine.Creator.Story;
    using Telmetra.StarDynasties.Engine.Creator.Story.Context;
    using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
    using Telmetra.StarDynasties.Engine.Memory.Collections;

    /// <summary>
    /// Abandons the named installation in every linked star system, passing the blamed character to
    /// the emotion handling.
    /// </summary>
    internal class DoInstallationAbandonEffect : StoryNodeEffect
    {
        private readonly StoryStringNode InstallationBlueprintIDNode;
        private readonly ListLink<StarSystem> StarSystemListLink;
        /// <summary>
        /// The blamed character link is created with its second argument true; its value is passed
        /// unchecked to AbandonWithEmotion.
        /// </summary>
        private readonly Link<Character> BlamedCharacterLink;
        private InstallationsDom InstallationsDom;

        public DoInstallationAbandonEffect() : base()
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
                // Pooled list sized for a few systems; the using block returns it even if an
                // abandon throws.
                StarSystemListLink.Get(starSystems);

                for (int i = 0; i < starSystems.Count; i++)
                {
                    StarInstallations installations = starSystems[i].Get<StarInstallations>();
                    if (installations != null)
                    {
                        // Systems lacking the installation are skipped, so a mixed list abandons
                        // only where it exists.
                        Installation installation = installations.GetInstallation(InstallationBlueprintIDNode.GetValue());
                        if (installation != null)
                            InstallationsDom.RepairAbandon.AbandonWithEmotion(update, installation, BlamedCharacterLink.Get(), true);
                    }
                }
            }
        }

        public override string GetDescriptionScript()
        {
            InstallationBlueprintElement blueprint = InstallationsDom.Blueprints.GetBlueprint(InstallationBlueprintIDNode.GetValue());

            if (blueprint != null)
                return Parameters.Format("Prediction.Effect.DoInstallationAbandon",
                    "Installation", blueprint.InstallationName,
                    "StarSystemList", StarSystemListLink.GetDescriptionScript());

            return null;
        }
    }
}
