/*
 * Passes a star system only when the linked character exists, is head of their house, and
 * CoreDom.Traversal places the system in that house's domain. A character who is not head fails
 * even for their own house's systems.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters
{
    class IsInDomainOfCharacterFilter : FilterOnRelationship<StarSystem, Character>
    {
        #region Non-Initialize Refs
        CoreDom CoreDom;
        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            CoreDom = Game == null ? null : Game.Domains.Get<CoreDom>();
        }
        #endregion

        public override bool PassesFilter(StarSystem starSystem)
        {
            var other = OtherLink.Get();

            return other != null && other.IsHead() && CoreDom.Traversal.IsMemberOfDomainOf(other.House, starSystem);
        }

        public override string GetDescriptionScript()
        {
            return Parameters.Format("Prediction.Filter.IsInDomainOf", "Other", OtherLink.GetDescriptionScript());
        }
    }
}
