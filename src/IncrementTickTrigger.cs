using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine
{
    /// <summary>
    /// Trigger that increments the simulation tick. Does nothing else as it is purely managed here
    /// and should be the FIRST in the global pretick trigger queue.
    /// </summary>
    [AttachOnCreate(typeof(Galaxy), false)]
    internal class IncrementTickTrigger : GalaxyComponent, IPreTickEventHandler, ISimulationTriggerHandler, IIdentifiesIfEnabled
    {
        /// <summary>
        /// Advances the simulation tick by one before other pretick handlers run, so handlers
        /// queued after it see the new tick.
        /// </summary>
        public void PreTickEvent()
        {
            Game.Domains.Get<TimeDom>().IncrementCurrentTick();
        }
    }
}
