/*
 * Public trigger handler with an enabled check, called through PreTickEvent.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine
{
    public interface IPreTickEventHandler : ISimulationTriggerHandler, IIdentifiesIfEnabled
    {
        void PreTickEvent();
    }
}
