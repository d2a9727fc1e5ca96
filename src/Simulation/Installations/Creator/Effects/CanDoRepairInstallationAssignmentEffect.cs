namespace Telmetra.StarDynasties.Engine.Simulation.Installations.Creator.Effects
{
    using Telmetra.StarDynasties.Engine.Creator.Editor;
    using Telmetra.StarDynasties.Engine.Creator.Story;
    using Telmetra.StarDynasties.Engine.Simulation.Core;
    using Telmetra.StarDynasties.Engine.Simulation.Installations;
    using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
    using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters;

    /// <summary>
    /// Checks whether a house could be given the repair task for the named installation in a target
    /// system.
    /// </summary>
    internal class CanDoRepairInstallationAssignmentEffect : CanDoAssignmentFilter<RepairInstallationAssignmentFactory, StarSystem>
    {
        private readonly StoryStringNode IDNode;
        private CoreDom CoreDom;
        private InstallationsDom InstallationsDom;

        public CanDoRepairInstallationAssignmentEffect() : base()
        {
            AddFixedChild(IDNode = new StoryStringNode(StringPropertySize.Small, false, "Installation ID"));
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();

            CoreDom = Game == null ? null : Game.Domains.Get<CoreDom>();

            if (Game != null) InstallationsDom = Game.Domains.Get<InstallationsDom>();
        }

        protected override Assignment GetValidAssignment(House house, StarSystem targetSystem)
        {
            // The domain test uses the house passed in, so only systems in
            // that house's domain ever yield an assignment.
            if (targetSystem != null && (CoreDom.Traversal.IsMemberOfDomainOf(house, targetSystem)))
            {
                StarInstallations starInstallations = targetSystem.Get<StarInstallations>();
                if (starInstallations != null)
                {
                    Installation installation = starInstallations.GetInstallation(IDNode.GetValue());
                    // A missing installation or one that cannot be repaired yields null, which
                    // means no valid assignment.
                    if (installation != null && (InstallationsDom.RepairAbandon.CanRepair(installation)))
                    {
                        // The assignment is built only after every check passes, so it never
                        // refers to an absent installation.
                        return (RepairInstallationAssignment.Get(Game, Factory, house, targetSystem, installation));
                    }
                }
            }
            return null;
        }

        public override string GetDescriptionScript()
        {
            InstallationBlueprintElement blueprint = InstallationsDom.Blueprints.GetBlueprint(IDNode.GetValue());

            if (blueprint != null)
            {
                return Parameters.Format("Prediction.Effect.CanDoRepairInstallationAssignment", "Installation", blueprint.InstallationName, "Target", TargetLink.GetDescriptionScript());
            }
            else
            {
                return null;
            }
        }
    }
    
}
