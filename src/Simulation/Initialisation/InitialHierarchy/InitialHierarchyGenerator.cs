/*
 * Builds the starting political hierarchy, and Generate hands the whole job to the cluster-based
 * generator. The class also holds a step-by-step procedure: one faction and ruling house per
 * colonized star, then merging of small or surplus factions into their nearest neighbours. Leagues
 * are then formed around the largest factions, and each pass adds one extra vassal per league.
 * Those steps share two helpers: one lists independent factions bordering a set of systems, and
 * the other picks the candidate whose systems lie closest on average.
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
using Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Initialisation.InitialHierarchy;

internal class InitialHierarchyGenerator
{
    /// <summary>
    /// Limits for merging: a merged faction may reach 5 systems, a faction under 2 systems is
    /// merged whenever any neighbour exists, and a parent with 3 or more systems stops taking
    /// merges.
    /// </summary>
    private const int MaxTargetFactionSize = 5;
    private const int MinFactionSize = 2;
    private const int MinNormalFactionSize = 3;

    /// <summary>
    /// While more than 10 factions are left to process, every faction is merged; after that only
    /// ones under the minimum size are. NumTargetLeagueVassal also serves as the step-distance
    /// cutoff in GetNearestFaction.
    /// </summary>
    private const int MaxSubNormalFaction = 10;
    private const int NumTargetLeagueVassal = 3;
    private const float RatioTargetLeagueToIndependent = 0.75f;
    private readonly Game Game;
    private readonly CoreDom CoreDom;
    private readonly PoliticsDom PoliticsDom;
    private readonly LeagueGenerator LeagueGenerator;
    private readonly ClusterBasedGenerator ClusterGenerator;
    private static readonly ILog Log = LogManager.GetLogger(typeof(InitialHierarchyGenerator));

    public InitialHierarchyGenerator(Game game)
    {
        Game = game;
        CoreDom = Game.Domains.Get<CoreDom>();
        PoliticsDom = Game.Domains.Get<PoliticsDom>();
        LeagueGenerator = new(Game);
        ClusterGenerator = new(Game);
    }

    public void Generate()
    {
        ClusterGenerator.Generate();
    }

    private void SpawnFactionPerStar()
    {
        foreach (StarSystem system in Game.Galaxy.AllStarSystemList)
        {
            if (system.IsColonized)
            {
                // Each colonized system becomes a one-system faction with a generated ruling
                // house, is set as its capital, and gives the faction its name.
                Faction faction = CoreDom.NodeChanges.CreateFaction();
                CoreDom.EdgeChanges.ChangeFactionOfStarSystem(system, faction, true);
                using (NewHouseArgs args = NewHouseArgs.Get(system))
                {
                    args.GenerateMembersAndHead = true;
                    args.SetAsRulingHouse = true;
                    PoliticsDom.GenerateNew.NewHouse(args);
                }
                CoreDom.EdgeChanges.SetCapitalSystem(system);
                PoliticsDom.SetName(faction);
            }
        }
    }

    private void ClumpIntoInitialFactionSet()
    {
        List<Faction> faction_list = Game.Galaxy.AllFactionList.ToList();
        // Shuffled so the merge order, and thus which factions absorb others, varies with the
        // game's random source.
        faction_list.Shuffle(Game.Random);

        while (faction_list.Count > 0)
        {
            Faction source_faction = faction_list[0];

            // The source at index 0 is examined once and removed at the end of the pass, so the
            // loop runs at most once per faction.
            if (faction_list.Count > MaxSubNormalFaction || source_faction.SystemList.Count < MinFactionSize)
            {
                List<Triple<StarSystem, int, int>> parent_list = new();

                foreach (StarSystem source_system in source_faction.SystemList)
                {
                    // Candidates are populated neighbours in other factions; a source under 2
                    // systems may join a faction of any size, otherwise the combined size must
                    // stay at or under 5.
                    foreach (StarSystem nearby_system in source_system.Get<StarProximity>().NearbySystemList.Where(s =>
                                 s.IsPopulated() && s.Faction != source_faction &&
                                 (source_faction.SystemList.Count < MinFactionSize ||
                                  s.Faction.SystemList.Count + source_faction.SystemList.Count <= MaxTargetFactionSize)))
                    {
                        Triple<StarSystem, int, int> res = parent_list.FirstOrDefault(r => r.Item1 == nearby_system);
                        // Each entry holds a neighbour system, its step distance and that
                        // faction's size. A closer route lowers a listed entry's distance;
                        // otherwise a new entry is appended, so one system may appear more than
                        // once, and the sort still brings its shortest entry forward.
                        if (res != null && res.Item2 > source_system.GetStepDistance(nearby_system))
                        {
                            res.Item2 = source_system.GetStepDistance(nearby_system);
                        }
                        else
                        {

                            parent_list.Add(new(nearby_system, source_system.GetStepDistance(nearby_system), nearby_system.Faction.SystemList.Count()));
                        }
                    }
                }

                if (parent_list.Count > 0)
                {

                    // Orders by distance, then by smaller faction: (A,2,4), (B,1,5), (C,1,3) sorts
                    // to C, B, A, so C's faction becomes the parent.
                    parent_list.Sort((t1, t2) =>
                    {
                        if (t1.Item2 < t2.Item2)
                            return -1;
                        if (t1.Item2 > t2.Item2)
                            return 1;
                        if (t1.Item3 < t2.Item3)
                            return -1;
                        return t1.Item3 > t2.Item3 ? 1 : 0;

                    });
                    Faction parent = parent_list[0].Item1.Faction;

                    // Iterates a copy made by ToList so moving systems out of the source does not
                    // disturb the loop.
                    foreach (StarSystem source_system in source_faction.SystemList.ToList())
                    {
 
                        CoreDom.EdgeChanges.ChangeFactionOfStarSystem(source_system, parent, true);
                    }
                    source_faction.Disable();

                    // if we just assigned a normal amount too it then no more ghost faction joining.
                    if (parent.SystemList.Count() >= MinNormalFactionSize)
                    {
                        // Once the parent reaches normal size it leaves the list, so it is never
                        // taken as a later source; Remove simply returns false if it was already
                        // gone.
                        faction_list.Remove(parent);
                    }
                }
            }

            faction_list.Remove(source_faction);

        }
    }

    private void GenerateLeagues()
    {
        using PooledList<Faction> faction_list = PooledList<Faction>.Get(115);
        IList<Faction> source_list = Game.Galaxy.FactionList;
        for (int i = 0; i < source_list.Count; i++)
        {
            if (source_list[i].IsEnabled)
                faction_list.Add(source_list[i]);
        }

        // Largest factions come first, so each league is mastered by the biggest faction still
        // free.
        faction_list.QuickSort((f1, f2) => f2.SystemList.Count - f1.SystemList.Count);

        // The integer count is divided by the float 3 + 1 + 1/0.75 ≈ 5.333: 20 factions give 3.75,
        // rounded to 4 leagues.
        int target_league_count = (int)Math.Round((faction_list.Count / (NumTargetLeagueVassal + 1 + (1 / RatioTargetLeagueToIndependent))));

        Log.Debug($"There are {faction_list.Count} factions, planning {target_league_count} leagues");

        int leagues_made = 0;

        while (faction_list.Count > 0 && leagues_made < target_league_count)
        {
            // The vassal can never be this faction, since nearby candidates exclude its own, so
            // index 0 is still the master when RemoveAt(0) runs. The master leaves the list
            // whether or not a vassal was found.
            Faction faction = faction_list[0];

            Log.Debug($"Finding best vassal for {faction}");

            Faction vassal_faction = null;

            using (PooledList<Faction> target_faction_list = GetNearbyIndependentFactionsManual(faction.SystemList))
            {
                vassal_faction = GetNearestFaction(faction, target_faction_list);
            }

            if (vassal_faction != null)
            {
                Log.Debug($"Creating new league, master = {faction}, vassal = {vassal_faction}");
                PoliticsDom.League.CreateNewLeague(faction);

                CoreDom.EdgeChanges.ChangeLeagueOfFaction(vassal_faction, faction.League);

                faction_list.Remove(vassal_faction);

                leagues_made++;
            }
            faction_list.RemoveAt(0);
        }
    }

    private void AddVassalFactionsIteration()
    {
        // Each enabled league gains at most one vassal per call. Candidates are gathered around
        // all systems its member factions hold, but only the master faction's systems drive the
        // distance check.
        IList<League> league_list = Game.Galaxy.LeagueList;

        for (int i = 0; i < league_list.Count; i++)
        {
            if (league_list[i].IsEnabled)
            {
                Faction faction = league_list[i].MasterFaction;

                Log.Debug($"Finding best vassal for {faction}");

                Faction vassal_faction = null;

                using (PooledList<StarSystem> ss_list = CoreDom.Traversal.GetSystems(league_list[i]))
                {
                    using (PooledList<Faction> target_faction_list = GetNearbyIndependentFactionsManual(ss_list))
                    {
                        vassal_faction = GetNearestFaction(faction, target_faction_list);
                    }
                }

                if (vassal_faction != null)
                {
                    Log.Debug($"Adding to league {league_list[i]}, new vassal = {vassal_faction}");
                    CoreDom.EdgeChanges.ChangeLeagueOfFaction(vassal_faction, faction.League);
                }
            }
        }
    }

    /// <summary>
    /// Get a list of all the nearby independent factions that are not part of the given systems.
    /// </summary>
    /// <param name="domainSystemList"></param>
    /// <returns>The pooled list must be disposed</returns>
    private PooledList<Faction> GetNearbyIndependentFactionsManual(IList<StarSystem> domainSystemList)
    {
        PooledList<Faction> nearbyFactionList = PooledList<Faction>.Get(115);
        using (PooledHashSet<Faction> starting_faction_hash_set = PooledHashSet<Faction>.Get())
        {
            // First records every faction owning one of the given systems so those factions are
            // excluded as candidates.
            for (int j = 0; j < domainSystemList.Count; j++)
            {
                starting_faction_hash_set.Add(domainSystemList[j].Faction);
            }

            for (int i = 0; i < domainSystemList.Count; i++)
            {
                StarProximity proximity = domainSystemList[i].Get<StarProximity>();
                for (int j = 0; j < proximity.NearbySystemList.Count; j++)
                {
                    Faction faction = proximity.NearbySystemList[j].Faction;
                    // A faction is kept only if it is owned, outside the starting factions, in no
                    // league, and not yet listed; the Contains check is a linear scan.
                    if (faction != null && !starting_faction_hash_set.Contains(faction) && faction.League == null && !nearbyFactionList.Contains(faction))
                    {
                        nearbyFactionList.Add(faction);
                    }
                }
            }
        }
        return nearbyFactionList;
    }

    /// <summary>
    ///     Gets the faction with the closest sum-total distance to the entire territory of the source faction.
    /// </summary>
    /// <param name="faction"></param>
    /// <param name="candidateList"></param>
    /// <returns></returns>
    private Faction GetNearestFaction(Faction faction, PooledList<Faction> candidateList)
    {
        // For each league-free candidate, every candidate system takes its step distance to the
        // closest source system, and both the sum and the minimum of those are tracked.
        float best_distance = float.MaxValue;
        Faction best_faction = null;
        for (int i = 0; i < candidateList.Count; i++)
        {
            Faction potential = candidateList[i];
            if (potential.League == null)
            {
                int total_distance = 0;
                int shortest_path = int.MaxValue;
                for (int j = 0; j < potential.SystemList.Count; j++)
                {
                    int distance = int.MaxValue;
                    for (int k = 0; k < faction.SystemList.Count; k++)
                    {
                        int candidate = potential.SystemList[j].GetStepDistance(faction.SystemList[k]);
                        if (candidate < distance)
                            distance = candidate;
                    }

                    if (distance < shortest_path)
                        shortest_path = distance;

                    total_distance += distance;
                }

                // Only candidates with a system under 3 steps away qualify, scored by average
                // distance: distances 1 and 3 give shortest 1 and metric 2. A candidate with no
                // systems keeps shortest_path at int.MaxValue and is skipped, so there is no
                // division by zero. Ties keep the earlier candidate, and null means none
                // qualified.
                if (shortest_path < NumTargetLeagueVassal)
                {
                    float metric = ((float)total_distance / potential.SystemList.Count);
                    if (metric < best_distance)
                    {
                        best_distance = metric;
                        best_faction = potential;
                    }
                }
            }
        }

        return best_faction;
    }
}
