/*
 * Base for filters that need the core domain. It re-reads the domain whenever the node's
 * references are refreshed, and the field is null while no game is attached.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal abstract class CoreDomFilter<T> : Filter<T> {
        protected CoreDom CoreDom;

        protected override void OnRefsUpdated() {
            base.OnRefsUpdated();
            CoreDom = Game?.Domains.Get<CoreDom>();
        }
    }
}
