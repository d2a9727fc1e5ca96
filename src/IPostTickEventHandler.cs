/*
 * Trigger handler with an enabled check, called through PostTickEvent.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine
{
    interface IPostTickEventHandler : ISimulationTriggerHandler, IIdentifiesIfEnabled
    {
        void PostTickEvent();
    }
}
