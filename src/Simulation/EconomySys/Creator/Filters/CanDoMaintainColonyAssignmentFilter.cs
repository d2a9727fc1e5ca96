/*
 * Story filter for the improve infrastructure assignment at a star system, passing only for
 * systems in the domain of the assigned house. It keeps the core domain service of the current
 * game, refreshed on each reference update, and checks membership through its traversal.
 */
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator.Filters
{
    #region Ordered by alphabetical order of the class name
    /// <summary>
    /// Filter for Improve Infrastructure, limited to systems in the assigned house's domain.
    /// </summary>
    internal class CanDoMaintainColonyAssignmentFilter : CanDoAssignmentFilter<MaintainColonyAssignmentFactory, StarSystem>
    {
        /// <summary>
        /// Null while the filter has no Game; assigned only in OnRefsUpdated.
        /// </summary>
        private CoreDom CoreDom;
        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            // Runs after the base update; a null Game leaves CoreDom null.
            CoreDom = Game == null ? null : Game.Domains.Get<CoreDom>();
        }

        protected override Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Assignment GetValidAssignment(House house, StarSystem targetSystem)
        {
            // Checks membership against the assigned house. Needs CoreDom to be set.
            if (targetSystem != null && CoreDom.Traversal.IsMemberOfDomainOf(house, targetSystem))
            {
                return MaintainColonyAssignment.Get(Game, Factory, house, targetSystem);
            }
            return null;
        }

        public override string GetDescriptionScript()
        {
            // Mirrors the effect's description so filter and effect read alike in the editor.
            return "assignable to: Improve Infrastructure at " + TargetLink.GetDescriptionScript();
        }
    }
    #endregion // Alphabetical order
}
