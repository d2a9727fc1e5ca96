/*
 * Passes a star system when the linked house exists and CoreDom.Traversal reports the system as a
 * member of that house's domain. A null link fails before CoreDom is touched.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters
{
    class IsInDomainOfHouseFilter : FilterOnRelationship<StarSystem, House>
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

            return other != null && CoreDom.Traversal.IsMemberOfDomainOf(other, starSystem);
        }

        public override string GetDescriptionScript()
        {
            return Parameters.Format("Prediction.Filter.IsInDomainOf", "Other", OtherLink.GetDescriptionScript());
        }
    }
}
