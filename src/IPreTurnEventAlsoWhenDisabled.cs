namespace Telmetra.StarDynasties.Engine
{
    /// <summary>
    /// Called before each turn's events, even when the entity or the handler is disabled.
    /// </summary>
    interface IPreTurnEventAlsoWhenDisabled : ISimulationTriggerHandler
    {
        void PreTurnEvent();
    }
}
