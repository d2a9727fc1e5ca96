/*
 * Trigger handler with an enabled check, called through PreTurnEvent.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine
{
    interface IPreTurnEventHandler : ISimulationTriggerHandler, IIdentifiesIfEnabled
    {
        void PreTurnEvent();
    }
}
