/*
 * Passes a star system when CoreDom.Traversal.AreMembersOfSameDomain holds for it and the linked
 * system. CoreDom is cached in OnRefsUpdated and is null when there is no game.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters
{
    class IsMemberOfSameDomainAs : FilterOnRelationship<StarSystem, StarSystem>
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
            return CoreDom.Traversal.AreMembersOfSameDomain(starSystem, other);
        }

        public override string GetDescriptionScript()
        {
            return Parameters.Format("Prediction.Filter.IsMemberOfSameDomainAs", "Other", OtherLink.GetDescriptionScript());
        }
    }
}
