/*
 * Merges neighbouring sovereign houses into leagues until about 65% of the enabled factions'
 * leading houses remain sovereign. Every border between two sovereigns yields pooled contention
 * points that score one side's local strength against the other's. The lowest point marks the
 * weakest border, and its SideA is placed under SideB's league. After each merge the points
 * touching either house are dropped and the winner's points are rebuilt, so scores reflect the
 * winner's grown territory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Initialisation.InitialHierarchy;

internal class LeagueGenerator
{
    /// <summary>
    /// For example, 20 enabled factions give round(13.0) = 13 sovereigns. The loop returns once
    /// 13 houses are left.
    /// </summary>
    private const float TargetRatioSovereign = 0.65f;
    /// <summary>
    /// Each system of the opposing sovereign subtracts 0.015 from that side's weight, so 10 systems
    /// cost 0.15.
    /// </summary>
    private const float TerritorySizePenaltyMultiplier = 0.015f;

    /// <summary>
    /// CompareTo sorts ascending by BalanceFromA, and a non-null point sorts before null.
    /// </summary>
    private class ContentionPoint : DisposablePooledObject, IComparable<ContentionPoint>
    {
        public static ContentionPoint Get(House sideA, House sideB, float balanceFromA)
        {
            ContentionPoint contentionPoint = Get(() => new ContentionPoint(), 128);
            contentionPoint.SideA = sideA;
            contentionPoint.SideB = sideB;
            contentionPoint.BalanceFromA = balanceFromA;
            return contentionPoint;
        }

        public House SideA { get; private set; }
        public House SideB { get; private set; }
        public float BalanceFromA { get; private set; }

        private ContentionPoint()
        {
        }

        /// <summary>
        /// Clears the house references when the point goes back to the pool.
        /// </summary>
        protected override void OnRelease()
        {
            base.OnRelease();
            SideA = null;
            SideB = null;
        }

        public int CompareTo(ContentionPoint other)
        {
            if (other == null)
                return -1;
            if (BalanceFromA < other.BalanceFromA)
                return -1;
            if (BalanceFromA > other.BalanceFromA)
                return 1;
            return 0;
        }
    };

    private readonly Game Game;
    private readonly CoreDom CoreDom;
    private readonly PoliticsDom PoliticsDom;

    private static readonly ILog Log = LogManager.GetLogger(typeof(LeagueGenerator));

    public LeagueGenerator(Game game)
    {
        Game = game;
        CoreDom = Game.Domains.Get<CoreDom>();
        PoliticsDom = Game.Domains.Get<PoliticsDom>();
    }


    public void Generate()
    {
        using PooledList<House> houseList = PooledList<House>.Get(Game.Galaxy.FactionList.Count);
        IList<Faction> candidateList = Game.Galaxy.FactionList;
        
        for (int i = 0; i < candidateList.Count; i++)
        {
            if (candidateList[i].IsEnabled)
                houseList.Add(candidateList[i].GetLeadingHouse());
        }

        // The target count comes from the leading houses of enabled factions only.
        int targetSovereignNum = (int)Math.Round(houseList.Count * TargetRatioSovereign);
        
        Log.Debug($"Clumping {houseList.Count} factions into {targetSovereignNum} sovereign entities");

        using PooledList<ContentionPoint> pointPool = PooledList<ContentionPoint>.Get(houseList.Count * 10);
        for (int i = 0; i < houseList.Count; i++)
        {
            AppendAllContentionPoints(houseList[i], pointPool);
        }
        
        while (true)
        {
            pointPool.QuickSort();

            // After the ascending sort, index 0 is the weakest border: SideA, the house whose side
            // is weaker there, loses to SideB.
            House winnerHouse = pointPool[0].SideB;
            House loserHouse = pointPool[0].SideA;
            
            for (int i = 0; i < pointPool.Count; i++)
            {
                // Every point naming either house is stale after the merge and is dropped; i--
                // keeps RemoveAt from skipping an entry.
                if (pointPool[i].SideA == winnerHouse || pointPool[i].SideB == winnerHouse || pointPool[i].SideA == loserHouse || pointPool[i].SideB == loserHouse)
                {
                    pointPool.RemoveAt(i);
                    i--;
                }
            }
            
            MakeMaster(winnerHouse, loserHouse);
            houseList.Remove(loserHouse);

            if (houseList.Count <= targetSovereignNum)
                return;
            
            // Rebuilds the winner's points against all its neighbours, and other houses' points
            // only against the winner, since those were the ones just removed.
            AppendAllContentionPoints(winnerHouse, pointPool);
            for (int i = 0; i < houseList.Count; i++)
            {
                if (houseList[i] != winnerHouse)
                    AppendAllContentionPoints(houseList[i], pointPool, winnerHouse);
            }
        }
    }

    private void AppendAllContentionPoints(House sovereignHouse, IList<ContentionPoint> pointList, House nearbyHouse = null)
    {
        using PooledList<StarSystem> systemList = CoreDom.Traversal.GetSystems(sovereignHouse.GetDomain());
        using PooledHashSet<StarSystem> systemHash = systemList.ToPooledHashSet();

        for (int i = 0; i < systemList.Count; i++)
        {
            // Balance is computed on the system's first qualifying neighbour and reused while it
            // stays non-zero.
            float balance = 0;

            StarProximity proximity = systemList[i].Get<StarProximity>();
            for (int j = 0; j < proximity.NearbySystemList.Count; j++)
            {
                StarSystem nearbySystem = proximity.NearbySystemList[j];
                if (nearbySystem.RulingHouse != null && !systemHash.Contains(nearbySystem))
                {
                    House targetSovereign = CoreDom.Traversal.GetSovereignOf(nearbySystem);
                    // With nearbyHouse set, only borders with that sovereign produce points.
                    if (nearbyHouse == null || nearbyHouse == targetSovereign)
                    {
                        if (balance == 0)
                        {
                            for (int k = 0; k < systemList.Count; k++)
                            {
                                // Own weights: distance 0 gives 1, otherwise (5 - d) / 4 for d up
                                // to 4, so 1 step gives 1, 2 gives 0.75, 3 gives 0.5 and 4 gives
                                // 0.25.
                                float distance = systemList[k].GetStepDistance(systemList[i]);
                                if (distance == 0)
                                    balance += 1;
                                else if (distance <= 4)
                                    balance += 1 * (4 - distance + 1) / 4;
                            }
                        }

                        float targetBalance = 0;
                        using PooledList<StarSystem> targetSystemList =
                            CoreDom.Traversal.GetSystems(targetSovereign.GetDomain());
                        for (int k = 0; k < targetSystemList.Count; k++)
                        {
                            // The opposing side uses the same weights without the distance 0 case,
                            // then subtracts the size penalty. Example: own system plus one at 2
                            // steps gives 1.75; opposing systems at 1 and 3 steps give 1.5 - 0.03
                            // = 1.47, so the point is about 1.19.
                            float distance = targetSystemList[k].GetStepDistance(systemList[i]);
                            if (distance <= 4)
                                targetBalance += 1 * (4 - distance + 1) / 4;
                        }

                        targetBalance -= (targetSystemList.Count * TerritorySizePenaltyMultiplier);

                        // One point is added per qualifying neighbour system, so a long shared
                        // border adds several points for the same pair.
                        pointList.Add(ContentionPoint.Get(sovereignHouse, targetSovereign, balance / targetBalance));
                    }
                }
            }
        }
    }

    private void MakeMaster(House master, House subject)
    {
        Faction masterFaction = master.GetFaction();
        Faction subjectFaction = subject.GetFaction();

        // The master's faction gets a league first if it does not already lead one.
        if (!masterFaction.IsMasterFaction())
        {
            PoliticsDom.League.CreateNewLeague(masterFaction);
        }

        // A subject already in a league brings every faction of that league along, and the emptied
        // league is then disbanded.
        if (subjectFaction.League != null)
        {
            League rebelLeagueFaction = subjectFaction.League;
            using PooledList<Faction> toChange = rebelLeagueFaction.FactionList.ToPooledList();
            for (int i = 0; i < toChange.Count; i++)
            {
                CoreDom.EdgeChanges.ChangeLeagueOfFaction(toChange[i], masterFaction.League);
            }
            PoliticsDom.League.DisbandLeague(rebelLeagueFaction);
        }
        else
        {
            CoreDom.EdgeChanges.ChangeLeagueOfFaction(subjectFaction, masterFaction.League);
        }
    }

    /// <summary>
    /// Returns each distinct sovereign ruling a system next to the house's domain but outside it;
    /// the caller disposes the list.
    /// </summary>
    private PooledList<House> GetNearbySovereignManual(House house)
    {
        PooledList<House> nearbyHouseList = PooledList<House>.Get(115);
        using PooledHashSet<House> houseHash = PooledHashSet<House>.Get();

        using PooledList<StarSystem> systemList = CoreDom.Traversal.GetSystems(house.GetDomain());
        using PooledHashSet<StarSystem> systemHash = systemList.ToPooledHashSet();

        for (int i = 0; i < systemList.Count; i++)
        {
            StarProximity proximity = systemList[i].Get<StarProximity>();
            for (int j = 0; j < proximity.NearbySystemList.Count; j++)
            {
                StarSystem nearbySystem = proximity.NearbySystemList[j];
                if (nearbySystem.RulingHouse != null && !systemHash.Contains(nearbySystem))
                {
                    House sovereign = CoreDom.Traversal.GetSovereignOf(nearbySystem);
                    if (houseHash.Add(sovereign))
                    {
                        nearbyHouseList.Add(sovereign);
                    }
                }
            }
        }
        
        return nearbyHouseList;
    }
}
