/*
 * Story effect that assigns a house to improve infrastructure at a star system, accepted only when
 * the system is a member of that house's domain. The core domain service is fetched from the game
 * on each reference update and cached for GetValidAssignment, so references must be updated before
 * validation runs.
 */
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator.Effects
{
    #region Ordered by alphabetical order of the class name
    /// <summary>
    /// Assigns Improve Infrastructure only at systems in the assigned house's domain.
    /// </summary>
    internal class DoMaintainColonyAssignmentEffect : DoAssignmentEffect<MaintainColonyAssignmentFactory, StarSystem>
    {
        /// <summary>
        /// Cached core domain; stays null while no Game is attached.
        /// </summary>
        private CoreDom CoreDom;
        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            // Looked up again on every reference change, after the base update, so a different
            // Game yields its own CoreDom.
            CoreDom = Game == null ? null : Game.Domains.Get<CoreDom>();
        }

        protected override Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Assignment GetValidAssignment(House house, StarSystem targetSystem)
        {
            // Same test as CanDoMaintainColonyAssignmentFilter; the assigned house's domain is
            // checked.
            if (targetSystem != null && CoreDom.Traversal.IsMemberOfDomainOf(house, targetSystem))
            {
                return MaintainColonyAssignment.Get(Game, Factory, house, targetSystem);
            }
            return null;
        }

        protected override string GetDescriptionScriptValidated()
        {
            // Same wording as CanDoMaintainColonyAssignmentFilter apart from the assigned-to
            // prefix and the assignee name.
            return AssigneeLink.GetDescriptionScript() + " is assigned to: Improve Infrastructure at " + TargetLink.GetDescriptionScript();
        }
    }
    #endregion // Alphabetical order
}
