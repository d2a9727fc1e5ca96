/*
 * Trigger handler with an enabled check, called through NewGameGenerated.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine
{
    interface INewGameGeneratedHandler : ISimulationTriggerHandler, IIdentifiesIfEnabled
    {
        void NewGameGenerated();
    }
}
