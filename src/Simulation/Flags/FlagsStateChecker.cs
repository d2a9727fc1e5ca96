/*
 * Reports an entity's visible flags as its states. Get reads the flag list from the entity's
 * IEntityFlagsTracker component and yields each flag whose IsVisible is set, or yields nothing
 * when the entity has no tracker.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Text;
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Flags
{
    internal class FlagsStateChecker : IEntityStateChecker
    {
        private Game Game;

        public FlagsStateChecker(Game game)
        {
            this.Game = game;
        }

        public IEnumerable<IEntityState> Get(Entity entity, WorldTime atTime)
        {
            // Yields are produced lazily, so the tracker and its list are read when the caller
            // iterates, not when Get is called.
            var myEntityFlags = entity.Get<IEntityFlagsTracker>();
            if (null != myEntityFlags)
            {
                var flags = myEntityFlags.GetFlagList();
                for(int i = 0; i < flags.Count; ++i)
                {
                    if(flags[i].IsVisible)
                    {
                        yield return flags[i];
                    }
                }
            }

            yield break;
        }
    }
}
