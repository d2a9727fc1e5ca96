namespace Telmetra.StarDynasties.Engine.Simulation.Installations.Creator.Filter
{
    using Telmetra.StarDynasties.Engine.Creator.Editor;
    using Telmetra.StarDynasties.Engine.Creator.Story;
    using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

    /// <summary>
    /// Story filter that passes a star system only when the named installation exists there and the
    /// system's installations allow its removal.
    /// </summary>
    internal class CanRemoveInstallationFilter : ComplexFilter<StarSystem>
    {
        private readonly StoryStringNode InstallationBlueprintIDNode;
        private InstallationsDom InstallationsDom;

        public CanRemoveInstallationFilter()
        {
            AddFixedChild(InstallationBlueprintIDNode = new StoryStringNode(StringPropertySize.Small, false, "Installation ID"));
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();

            if (Game != null) InstallationsDom = Game.Domains.Get<InstallationsDom>();
        }

        public override bool PassesFilter(StarSystem starSystem)
        {
            // A system without an installations component, or without that installation, fails
            // rather than throwing.
            StarInstallations starInstallations = starSystem.Get<StarInstallations>();
            if (starInstallations != null)
            {
                var installation = starInstallations.GetInstallation(InstallationBlueprintIDNode.GetValue());
                if (installation != null)
                    return starInstallations.CanRemoveInstallation(installation);
            }
            return false;
        }

        public override string GetDescriptionScript()
        {
            // Returns null when the ID names no blueprint, so the editor shows nothing for a bad
            // ID.
            InstallationBlueprintElement blueprint = InstallationsDom.Blueprints.GetBlueprint(InstallationBlueprintIDNode.GetValue());

            if (blueprint != null)
                return Parameters.Format("Prediction.Filter.CanRemoveInstallation", "Installation", blueprint.InstallationName);
                
            return null;
        }
    }
}
