namespace Telmetra.StarDynasties.Engine.Simulation.Installations.Creator.Effects
{
    using Telmetra.StarDynasties.Engine.Creator.Editor;
    using Telmetra.StarDynasties.Engine.Creator.Story;
    using Telmetra.StarDynasties.Engine.Simulation.Core;
    using Telmetra.StarDynasties.Engine.Simulation.Installations;
    using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
    using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Effects;

    /// <summary>
    /// Gives a house the repair task for the named installation in the target system, when the same
    /// checks as the matching can-do filter pass.
    /// </summary>
    internal class DoRepairInstallationAssignmentEffect : DoAssignmentEffect<RepairInstallationAssignmentFactory, StarSystem>
    {
        private readonly StoryStringNode IDNode;
        private CoreDom CoreDom;
        private InstallationsDom InstallationsDom;

        public DoRepairInstallationAssignmentEffect() : base()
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
            // Domain membership is checked for the house argument, so targets outside that house's
            // domain yield no assignment.
            if (targetSystem != null && (CoreDom.Traversal.IsMemberOfDomainOf(house, targetSystem)))
            {
                StarInstallations starInstallations = targetSystem.Get<StarInstallations>();
                if (starInstallations != null)
                {
                    Installation installation = starInstallations.GetInstallation(IDNode.GetValue());
                    // A missing or unrepairable installation returns null, so no task is created.
                    if (installation != null && (InstallationsDom.RepairAbandon.CanRepair(installation)))
                    {
                        return (RepairInstallationAssignment.Get(Game, Factory, house, targetSystem, installation));
                    }
                }
            }
            return null;
        }

        protected override string GetDescriptionScriptValidated()
        {
            // Text is built only for a known blueprint; an unknown ID returns null.
            InstallationBlueprintElement blueprint = InstallationsDom.Blueprints.GetBlueprint(IDNode.GetValue());

            if (blueprint != null)
            {
                return Parameters.Format("Prediction.Effect.DoInstallationRepair", "Assignee", AssigneeLink.GetDescriptionScript(), "Installation", blueprint.InstallationName, "Target", TargetLink.GetDescriptionScript());
            }
            else
            {
                return null;
            }
        }
    }
    
}
