/*
 * Works out how many vassals a faction may hold and how far it is over that limit. The limit comes
 * from the faction's VassalLimitTracker when the faction is enabled; it is 1 when the faction is
 * disabled and 0 for null. The vassal count is the faction's systems beyond one plus, for a master
 * faction, the other factions in its league. The penalties measure the overshoot as a count or as
 * a fraction, and MapToIdealRatio splits spare systems between rulers and leaders. A static
 * constructor builds a size-to-limit table from anchor points, and the instance constructor
 * registers role lines that show the tracker's administration and technology modifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Components;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts
{
    internal class VassalLimit
    {
        
        private readonly Game Game;

        /// <summary>
        /// The index is a size and the value is its limit. The anchors in the static constructor
        /// fill the table segment by segment, leaving entries for sizes 0 through 79.
        /// </summary>
        private static readonly List<int> SizeToLimitMap = new List<int>();

        static VassalLimit()
        {
            // Each call extends the table from its current end up to the given size, starting from
            // the last stored limit. Entries 2 to 6 are exactly 5 because that segment both starts
            // and ends at 5.
            FillLookupTable(1, 5);
            FillLookupTable(2, 5);
            FillLookupTable(3, 5);
            FillLookupTable(4, 5);
            FillLookupTable(5, 5);
            FillLookupTable(6, 5);
            FillLookupTable(11, 7);
            FillLookupTable(14, 9);
            FillLookupTable(22, 11);
            FillLookupTable(26, 13);
            FillLookupTable(37, 15);
            FillLookupTable(42, 17);
            FillLookupTable(56, 19);
            FillLookupTable(62, 21);
            FillLookupTable(79, 23);
        }

        private static void FillLookupTable(int startSize, int startLimit, int endSize, int endLimit)
        {
            // Pads with zeros when a segment starts past the end. The two-argument overload always
            // starts at the current Count, so the static calls never pad.
            for (int i = SizeToLimitMap.Count; i < startSize; i++)
                SizeToLimitMap.Add(0);
            for (int curSize = startSize; curSize <= endSize; curSize++)
            {
                // When both end limits are equal, interpolation is skipped. Otherwise the
                // ExtraMath.LinearMap result is rounded with Math.Round, which rounds halves to
                // the nearest even number.
                int limit =
                    startLimit == endLimit
                        ? endLimit
                        : (int)Math.Round(
                            ExtraMath.LinearMap((float)curSize, (float)startSize, (float)endSize, (float)startLimit,
                                (float)endLimit));
                // Appends when the table ends exactly at this size; otherwise it overwrites the
                // existing entry.
                if (SizeToLimitMap.Count == curSize)
                    SizeToLimitMap.Add(limit);
                else
                    SizeToLimitMap[curSize] = limit;
            }
        }

        private static void FillLookupTable(int endSize, int endLimit)
        {
            // The first segment starts at size 0 with limit 0.
            if (SizeToLimitMap.Count == 0)
            {
                FillLookupTable(0, 0, endSize, endLimit);
                return;
            }
            // Starts at the first missing size and carries the last stored limit as the segment's
            // starting value.
            FillLookupTable(SizeToLimitMap.Count, SizeToLimitMap[SizeToLimitMap.Count - 1], endSize, endLimit);
        }

        public VassalLimit(Game game)
        {
            Game = game;
            Game.Domains.Get<PoliticsDom>();
            var rolesDom = Game.Domains.Get<RolesDom>();
            // Each role line returns text only for its own role, and only for a leading house of
            // an enabled faction. Returning null means the line adds nothing.
            rolesDom.AddHouseRoleLine((h, r, s) =>
            {
                if (r == HouseRole.Administration && h.IsLeading() && h.GetFaction().IsEnabled)
                    return
                        "<av>" +
                        h.GetFaction().Get<VassalLimitTracker>().CalculateModifierFromAdministration(out _) +
                        "</av> Maximum Vassals";
                return null;
            });
            rolesDom.AddHouseRoleLine((h, r, s) =>
            {
                if (r == HouseRole.Technology && h.IsLeading() && h.GetFaction().IsEnabled)
                    return
                        "<av>" + h.GetFaction().Get<VassalLimitTracker>().CalculateModifierFromTechnology(out _) +
                        "</av> Maximum Vassals";
                return null;
            });
        }

        /// <summary>
        /// Runs MapToIdealRatio with the faction's limit and vassal-system count and keeps only the
        /// ruler count. GetIdealNumLeaders does the same but keeps the leaders.
        /// </summary>
        public int GetIdealNumRulers(Faction faction)
        {
            int numRulers;
            int numLeaders;
            MapToIdealRatio(GetMaxVassals(faction), GetNumVassalSystems(faction),
                out numRulers, out numLeaders);
            return numRulers;
        }

        public int GetIdealNumLeaders(Faction faction)
        {
            int numRulers;
            int numLeaders;
            MapToIdealRatio(GetMaxVassals(faction), GetNumVassalSystems(faction),
                out numRulers, out numLeaders);
            return numLeaders;
        }

        public int GetMaxVassals(Faction faction)
        {
            if (faction == null)
                return 0;
            if (faction.IsEnabled)
                return faction.Get<VassalLimitTracker>().VassalLimit;
            return 1;
        }

        public int GetFixedPenalty(Faction faction)
        {
            return GetFixedPenalty(faction, GetNumVassals(faction));
        }

        public int GetNextFixedPenalty(Faction faction)
        {
            return GetFixedPenalty(faction, GetNumVassals(faction) + 1);
        }

        public float GetFractionPenalty(Faction faction)
        {
            return GetFractionPenalty(faction, GetNumVassals(faction));
        }

        public float GetNextFractionPenalty(Faction faction)
        {
            return GetFractionPenalty(faction, GetNumVassals(faction) + 1);
        }

        public int GetNumVassals(Faction faction)
        {
            // Example: a master faction with 4 systems leading a league of 3 factions has (4 - 1)
            // + (3 - 1) = 5 vassals.
            int numVassals = faction.SystemList.Count() - 1;
            if (faction.IsMasterFaction())
                numVassals += faction.League.FactionList.Count() - 1;
            return numVassals;
        }

        private int GetNumVassalSystems(Faction faction)
        {
            int numSystems;
            if (faction.IsMasterFaction())
            {
                // For a master faction, the systems of the whole league are pooled, less one.
                numSystems = faction.League.FactionList.Sum(f => f.SystemList.Count()) - 1;
            }
            else
            {
                numSystems = faction.SystemList.Count() - 1;
            }
            return numSystems;
        }

        private int GetFixedPenalty(Faction faction, int atNumVassals)
        {
            // Example: 7 vassals against a limit of 5 gives 2, and GetNextFixedPenalty would
            // report 3.
            return Math.Max(0, atNumVassals - GetMaxVassals(faction));
        }

        private float GetFractionPenalty(Faction faction, int atNumVassals)
        {
            var maxVassals = GetMaxVassals(faction);
            // Example: 7 vassals against a limit of 5 gives 7 / 5 - 1 = 0.4. At or under the limit
            // the result is 0.
            return Math.Max(0, (float)atNumVassals / maxVassals - 1);
        }

        private void MapToIdealRatio(int maxVassals, int numSystems, out int numRulers, out int numLeaders)
        {
            //Ideal is to have ~ maxVassals/2 leaders, and maxVassals/2 rulers.
            //But only if we have systems to spare...
            //Do an iterative "dynamic programming" approach to resolve what the ideal ratio would be.
            int curNumSystems = numSystems;
            // Starts with every system as a ruler and no leaders.
            numRulers = numSystems;
            numLeaders = 0;
            // Example: with maxVassals 4 and 8 systems, two leader steps take rulers from 8 to 6
            // to 4. Two ruler steps then take them to 3 and 2, where rulers are no longer above (4
            // + 1) / 2 = 2, ending with 2 rulers and 2 leaders.
            while (curNumSystems > maxVassals && numRulers > (maxVassals + 1) / 2)
            {
                //If we got lots of systems, keep making the ideal closer to one to one leaders and rulers until we hit the limit enough.
                //to have the leaders up to the number of systems more than the limit (+1).
                if (numLeaders < maxVassals / 2)
                {
                    //Give all but one system we don't need to a leader.
                    numLeaders++;
                    // A leader step removes two rulers while adding one leader, so each such step
                    // lowers the combined count by one.
                    numRulers -= 2;
                }
                else //If we have too many leaders, make rulers again.
                {
                    //Give one system we can't use to a ruler.
                    numRulers--;
                }
                // Each pass uses up one system over the limit, so the loop runs at most numSystems
                // - maxVassals times.
                curNumSystems--;
            }
        }
    }
}
