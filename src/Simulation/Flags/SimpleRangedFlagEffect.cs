/*
 * Flag effect anchored on one star system that, when added, attaches itself to the EntityFlags of
 * each colonized system within Config.Range of that anchor, the anchor included, and when removed
 * detaches from the systems found the same way. Removal recomputes the set of systems instead of
 * remembering it, so it reaches only those within range at that moment. Subclasses can react per
 * system through OnAdded and OnRemoved, or to the whole list through OnAddedAll and OnRemovedAll,
 * which run after the loop.
 */
using Telmetra.StarDynasties.Engine.Memory.Collections;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Flags
{
    class SimpleRangedFlagEffect<TConfig> : SimpleFlagEffect<StarSystem, TConfig> where TConfig : SimpleFlagEffectConfig, ISimpleRangedFlagEffectConfig
    {
        public StarSystem StarSystem { get { return Entity; } }
        public int Range { get { return Config.Range; } }

        protected SimpleRangedFlagEffect()
        {
        }

        public override void Added()
        {
            // An effect with no anchor system does nothing.
            if (StarSystem != null)
            {
                var mapDom = Game.Domains.Get<MapDom>();
                // The pooled list starts with capacity 314 and goes back to the pool when the
                // using block ends.
                using (var localSystemList = PooledList<StarSystem>.Get(314))
                {
                    // Appends the systems within Config.Range of the anchor to the list.
                    mapDom.GetWithinRange.AppendWithinRange(StarSystem, Config.Range, false, false, true, false, localSystemList);

                    // Makes sure the anchor system is considered even if the range lookup left it
                    // out.
                    if (!localSystemList.Contains(StarSystem))   // just double-making sure
                    {
                        localSystemList.Add(StarSystem);
                    }

                    for (var systemIndex = 0; systemIndex < localSystemList.Count; systemIndex++)
                    {
                        // Uncolonized systems never receive the effect.
                        if (localSystemList[systemIndex].IsColonized)
                        {
                            var flags = localSystemList[systemIndex].Get<EntityFlags>();
                            // Systems without an EntityFlags component are skipped, and OnAdded
                            // runs only for systems that actually received the effect.
                            if (flags != null)
                            {
                                flags.AddFlagEffect(this);
                                OnAdded(localSystemList[systemIndex]);
                            }
                        }
                    }

                    // Receives the whole list, including uncolonized systems and systems without
                    // flags that were skipped above.
                    OnAddedAll(localSystemList);
                }
            }
        }

        public override void Removed()
        {
            // Mirrors Added: same lookup, same filters, but removes the effect and calls the
            // removal hooks.
            if (StarSystem != null)
            {
                var mapDom = Game.Domains.Get<MapDom>();
                using (var localSystemList = PooledList<StarSystem>.Get(314))
                {
                    mapDom.GetWithinRange.AppendWithinRange(StarSystem, Config.Range, false, false, true, false, localSystemList);

                    if (!localSystemList.Contains(StarSystem))   // just double-making sure
                    {
                        localSystemList.Add(StarSystem);
                    }

                    for (var systemIndex = 0; systemIndex < localSystemList.Count; systemIndex++)
                    {
                        if (localSystemList[systemIndex].IsColonized)
                        {
                            var flags = localSystemList[systemIndex].Get<EntityFlags>();
                            if (flags != null)
                            {
                                flags.RemoveFlagEffect(this);
                                OnRemoved(localSystemList[systemIndex]);
                            }
                        }
                    }

                    // Like OnAddedAll, receives every system found, not just those the effect was
                    // removed from.
                    OnRemovedAll(localSystemList);
                }
            }
        }

        protected virtual void OnAdded(StarSystem localSystem)
        {
            // subclasses may implement this if needed
        }

        protected virtual void OnRemoved(StarSystem localSystem)
        {
            // subclasses may implement this if needed
        }

        protected virtual void OnAddedAll(IList<StarSystem> localSystemList)
        {
            // subclasses may implement this if needed
        }

        protected virtual void OnRemovedAll(IList<StarSystem> localSystemList)
        {
            // subclasses may implement this if needed
        }
    }
}
