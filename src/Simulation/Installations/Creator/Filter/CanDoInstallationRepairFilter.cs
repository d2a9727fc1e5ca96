namespace Telmetra.StarDynasties.Engine.Simulation.Installations.Creator.Filter
{
    using Telmetra.StarDynasties.Engine.Creator.Editor;
    using Telmetra.StarDynasties.Engine.Creator.Story;
    using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

    /// <summary>
    /// Story filter that passes a star system only when it holds an installation of the given
    /// blueprint ID and that installation can currently be repaired.
    /// </summary>
    internal class CanDoInstallationRepairFilter : ComplexFilter<StarSystem>
    {
        private readonly StoryStringNode InstallationBlueprintIDNode;
        private InstallationsDom InstallationsDom;

        public CanDoInstallationRepairFilter()
        {
            AddFixedChild(InstallationBlueprintIDNode = new StoryStringNode(StringPropertySize.Small, false, "Installation ID"));
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();

            // Without a game the domain stays unset, so the filter must only run once refs are
            // updated with a game present.
            if (Game != null) InstallationsDom = Game.Domains.Get<InstallationsDom>();
        }

        public override bool PassesFilter(StarSystem starSystem)
        {
            // Systems with no installations component never pass, rather than throwing.
            var starInstallations = starSystem.Get<StarInstallations>();
            if (starInstallations != null)
            {
                var installation = starInstallations.GetInstallation(InstallationBlueprintIDNode.GetValue());
                return installation != null && (InstallationsDom.RepairAbandon.CanRepair(installation));
            }
            return false;
        }

        public override string GetDescriptionScript()
        {
            // Description is null when the ID matches no blueprint, so an unset ID shows no text.
            var blueprint = InstallationsDom.Blueprints.GetBlueprint(InstallationBlueprintIDNode.GetValue());

            if (blueprint != null)
                return Parameters.Format("Prediction.Filter.CanDoInstallationRepair", "Installation", blueprint.InstallationName);

            return null;
        }
    }
}
