/*
 * Story effect that assigns a house to rebuild the colony at a star system, valid only for a
 * system that is colonized but has no population.
 */
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator.Effects
{
    #region Ordered by alphabetical order of the class name
    internal class DoRebuildColonyAssignmentEffect : DoAssignmentEffect<RebuildColonyAssignmentFactory, StarSystem>
    {
        protected override Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Assignment GetValidAssignment(House house, StarSystem targetSystem)
        {
            // The null test comes first, so the property reads run only on a real system; a
            // populated colony or an uncolonized system also gives null and no assignment.
            if (targetSystem != null
                && targetSystem.IsColonized
                && !targetSystem.IsPopulated())
            {
                return RebuildColonyAssignment.Get(Game, Factory, house, targetSystem);
            }
            return null;
        }

        protected override string GetDescriptionScriptValidated()
        {
            return AssigneeLink.GetDescriptionScript() + " is assigned to: Rebuild Colony at " + TargetLink.GetDescriptionScript();
        }
    }
    #endregion // Alphabetical order
}
