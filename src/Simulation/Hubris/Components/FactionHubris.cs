/*
 * Computes a faction's hubris, a score for how much larger its realm is than the nearby sovereign
 * realms, at most once per galaxy time. Reading Hubris triggers ValidateCache. For a sovereign
 * faction, ValidateCache rebuilds the nearby-sovereign list when a proximity change event has
 * marked it stale, then compares system counts across whole leagues. It stores the result along
 * with the current time. Non-sovereign factions get zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;

namespace Telmetra.StarDynasties.Engine.Simulation.Hubris.Components
{
    [AttachOnEnable(typeof(Faction))]
    [DetachOnDisable]
    internal class FactionHubris : FactionComponent,
        IEntityEventSubscriber<PoliticallyNearbyFactionsPossibleChangeEventArgs>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FactionHubris));
        private FactionPoliticalProximity PoliticalProximity;
        private WorldTime CacheTime;
        private float _CachedHubris;
        private readonly List<Faction> NearbySovereignList = new List<Faction>();
        /// <summary>
        /// Starts false, so the first sovereign calculation builds the list; HandleEvent sets it
        /// back to false.
        /// </summary>
        private bool IsNearbyCacheValid;
        public float Hubris
        {
            get
            {
                ValidateCache();
                return _CachedHubris;
            }
        }

        public override void OnStart()
        {
            PoliticalProximity = Faction.Get<FactionPoliticalProximity>();
            // Subscribing to proximity changes lets the nearby list stay cached across turns,
            // until the set of nearby factions may have changed.
            PoliticalProximity.Subscribe(this);
        }

        public void HandleEvent(Entity entity, PoliticallyNearbyFactionsPossibleChangeEventArgs eventArgs)
        {
            IsNearbyCacheValid = false;
        }

        private void ValidateCache()
        {
            // Recomputes only when the galaxy time differs from the time of the last computation.
            // Reads at the same time reuse _CachedHubris.
            if (!Game.Galaxy.CurrentTime.IsTheSameAs(CacheTime))
            {
                if (Faction.IsSovereign())
                {
                    ValidateNearbyCache();
                    var systemsInSovereign = GetSystemsInSovereign(Faction);
                    int totalSystems = systemsInSovereign;
                    foreach (var faction in NearbySovereignList)
                    {
                        totalSystems += GetSystemsInSovereign(faction);
                    }
                    // The faction itself is included in the average. Example: own realm 12
                    // systems, two neighbours with 3 each; the average is 18/3 = 6, and
                    // ratioToAverage is (12-6)/6 = 1.
                    var averageSystemsInSovereign = (float)totalSystems / (NearbySovereignList.Count + 1);
                    var ratioToAverage = (systemsInSovereign - averageSystemsInSovereign) / averageSystemsInSovereign;
                    _CachedHubris = ExtraMath.Sigmoid(ratioToAverage * 2) * 2 - 1;
                    // Values within 0.2 of zero are set to zero, so realms near the average get no
                    // hubris.
                    if (Math.Abs(_CachedHubris) < 0.2f)
                    {
                        _CachedHubris = 0;
                    }
                }
                else
                {
                    _CachedHubris = 0;
                }

                CacheTime = Game.Galaxy.CurrentTime;
            }
        }

        private int GetSystemsInSovereign(Faction faction)
        {
            if (faction.League == null)
            {
                return faction.SystemList.Count();
            }
            // For a league member, the systems of every faction in the league are summed.
            return faction.League.FactionList.Sum(f => f.SystemList.Count());
        }

        private void ValidateNearbyCache()
        {
            if (!IsNearbyCacheValid)
            {
                NearbySovereignList.Clear();
                foreach (var politicalFaction in PoliticalProximity.NearbyFactions)
                {
                    if (politicalFaction.IsSovereign())
                    {
                        NearbySovereignList.Add(politicalFaction);
                    }
                }
                IsNearbyCacheValid = true;
            }
        }
    }
}
