/*
 * Trigger handler with an enabled check, called through Loaded.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine
{
    public interface ILoadedHandler : ISimulationTriggerHandler, IIdentifiesIfEnabled
    {
        void Loaded();
    }
}
