/*
 * Trigger handler with an enabled check, called through PreTurn.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine
{
    interface IPreTurnHandler : ISimulationTriggerHandler, IIdentifiesIfEnabled
    {
        void PreTurn();
    }
}
