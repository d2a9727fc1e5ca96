/*
 * Keeps a galaxy-wide set of storylet names that have already triggered, and saves it with the
 * game. Storylets are matched by StoryName alone, so two storylets with the same name count as
 * one. It also offers a debug action that reloads creator packs through StoryEventsDom.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Components
{
    [AttachOnCreate(typeof(Galaxy), false)]
    internal class GalaxyStoryEventsComponent : GalaxyComponent, IPersistable, IDebugActionFactory
    {
        /// <summary>
        /// Saving and loading go through this property; on load the HashSet is rebuilt from the
        /// stored sequence, so any repeated names collapse into one.
        /// </summary>
        [PersistableProperty]
        private IEnumerable<string> TriggeredStorylets_Persistence
        {
            get { return TriggeredStorylets; }
            set { TriggeredStorylets = new HashSet<string>(value); }
        }

        private HashSet<string> TriggeredStorylets = new HashSet<string>();

        public void RegisterTriggered(Storylet storylet)
        {
            // Registering a name that is already present leaves the set unchanged.
            TriggeredStorylets.Add(storylet.StoryName);
        }

        public bool HasTriggered(Storylet storylet)
        {
            return TriggeredStorylets.Contains(storylet.StoryName);
        }

        public IEnumerable<DebugAction> GetDebugActions()
        {
            yield return new DebugAction("Reload Creator Packs", DebugVisibility.Public, () => {
                Game.Domains.Get<StoryEventsDom>().Reload();
            });
        }
    }
}
