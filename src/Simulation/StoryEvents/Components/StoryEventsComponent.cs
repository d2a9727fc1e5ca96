/*
 * Holds a persisted register of named float variables for one entity and a no-op PreTurn that
 * entity-specific subclasses override. Debug actions requested through the story event factory
 * interface come from each subclass's GetStoryEventDebugActions.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using log4net;
 
namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Components
{
    internal abstract class StoryEventsComponent 
        : Component, IPersistable, IPreTurnHandler, ISimulationTriggerHandler, IIdentifiesIfEnabled, IStoryEventFactory
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(StoryEventsComponent));

        /// <summary>
        /// Saved with the component, so variables survive a save and load.
        /// </summary>
        [PersistableField] 
        private PersistableDictionary<string, float>
            VariableRegister = new PersistableDictionary<string, float>();

        protected abstract IEnumerable<DebugAction> GetStoryEventDebugActions();

        IEnumerable<DebugAction> IStoryEventFactory.GetDebugActions()
        {
            return GetStoryEventDebugActions();
        }

        public virtual void PreTurn()
        {
        }

        /// <summary>
        /// A null or empty name, or a name that was never set, reads as 0.
        /// </summary>
        public float GetVariable(string varName)
        {
            if (string.IsNullOrEmpty(varName))
            {
                return 0f;
            }

            float value;
            VariableRegister.TryGetValue(varName, out value);
            return value;
        }

        /// <summary>
        /// A null or empty name is ignored, and setting an existing name overwrites its value.
        /// </summary>
        public void SetVariable(string varName, float value)
        {
            if (!string.IsNullOrEmpty(varName))
            {
                VariableRegister[varName] = value;
            }
        }
    }
}
