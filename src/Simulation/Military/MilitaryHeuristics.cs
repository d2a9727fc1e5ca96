using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Military
{
    /// <summary>
    /// There are certain details that make AI think it or a house is in a better position than it really is.
    /// Things like not desiring to declare a war that would make it in their best interest to do so.
    /// Or perhaps more drawn out wars funded by one faction supporting a more bumbling one.
    /// They are that bad at thinking leading to sudden large drops in military power with money going hand-in-hand.
    /// This creates a very essential Rubber Banding to the AI that prevents this I feel.
    /// Especially when one is pressured by another not in the same league.
    /// That is that one monolithic scary AI requiring multiple lesser AI's to defeat it.
    /// In certain cases, it may be necessary to differentiate AI's who would prefer to target good natured neutral empires vs evil and more unpredictable enemies.
    /// Certainly there will be a need to devise a series of mathematical heuristics for what counts as power, such as per below.
    /// First, consider the actual [Military Strength],
    /// Somehow make the following things matter less than some unreasonable amount:
    /// The wealth of the faction.
    /// The amount of territory.
    /// The density of wars.
    /// The number of neighboring enemies.
    /// </summary>
    internal class MilitaryHeuristics
    {
        /// <summary>
        /// Reused scratch lists, created lazily by each caller. Every method that fills
        /// StarSystemList or StrengthList clears it before returning, so the next call starts
        /// empty.
        /// </summary>
        [ThreadStatic] private List<StarSystem> StarSystemList;
        [ThreadStatic] private List<float> StrengthList;
        private readonly Game Game;
        private readonly MilitaryDom MilitaryDom;
        private readonly WarDom WarDom;
        private readonly VisibilityDom VisibilityDom;

        public MilitaryHeuristics(Game game)
        {
            Game = game;
            MilitaryDom = Game.Domains.Get<MilitaryDom>();
            WarDom = Game.Domains.Get<WarDom>();
            VisibilityDom = Game.Domains.Get<VisibilityDom>();
        }

        public float GetDomainStrength(House house, bool useMidStrength = true, bool useLinearSum = false,
            House excludeHouse = null)
        {
            if (house == null)
                return 0;
            // 314 is only the starting capacity. Leaving the using block returns the list to the
            // pool.
            using (var pooledList = PooledList<StarSystem>.Get(314))
            {
                var excludeHouseEntity = excludeHouse == null ? null : excludeHouse.GetDomain();
                // An archon counts every faction in its league, another leading house counts its
                // own faction, and any other house counts only its home system.
                if (house.IsLeading())
                {
                    if (house.IsArchon())
                    {
                        var factionList = house.GetLeague().FactionList;
                        for (var index = 0; index < factionList.Count; ++index)
                        {
                            if (factionList[index] != excludeHouseEntity)
                            {
                                var systemList = factionList[index].SystemList;
                                for (var systemIndex = 0; systemIndex < systemList.Count; ++systemIndex)
                                {
                                    // Each system is compared with the excluded house's domain
                                    // object as well as each faction.
                                    if (systemList[systemIndex] != excludeHouseEntity)
                                        pooledList.Add(systemList[systemIndex]);
                                }
                            }
                        }
                    }
                    else
                    {
                        var systemList = house.GetFaction().SystemList;
                        for (var index = 0; index < systemList.Count; ++index)
                            if (systemList[index] != excludeHouseEntity)
                                pooledList.Add(systemList[index]);
                    }
                }
                else
                {
                    pooledList.Add(house.HomeSystem);
                }

                var domainStrength = GetStrength(pooledList, useMidStrength, useLinearSum);
                return domainStrength;
            }
        }

        /// <summary>
        /// Useful AI heuristic for deciding when the time is acceptable to make a first move.
        /// </summary>
        public float GetRelativeDomainStrength(House house, House otherHouse, bool useMidStrength = true,
            bool useLinearSum = false,
            bool excludeFromEachOthersDomains = true)
        {
            if (house == null || otherHouse == null)
                return 0;
            // By default each side leaves the other out of its own domain, so a shared faction or
            // league is not counted for both.
            var leftStrength = GetDomainStrength(house, useMidStrength, useLinearSum,
                excludeFromEachOthersDomains ? otherHouse : null);
            var rightStrength = GetDomainStrength(otherHouse, useMidStrength, useLinearSum,
                excludeFromEachOthersDomains ? house : null);

            if (leftStrength == 0 && rightStrength == 0)
                return 0.5f;
            // Gives house's share of the combined strength, from 0 to 1. If both sides are zero,
            // 0.5 is returned instead of dividing by zero.
            return leftStrength / (leftStrength + rightStrength);
        }

        public float GetEnemyStrength(House house, bool useMidStrength = true,
            bool useLinearSum = false,
            bool onlyNearbyEnemies = true)
        {
            // Only leading houses have a faction, so any other house is treated as having no
            // enemies.
            if (house == null || !house.IsLeading())
                return 0f;

            if (StarSystemList == null)
                StarSystemList = new List<StarSystem>();

            if (house.IsLeading())
            {
                var faction = house.GetFaction();
                if (onlyNearbyEnemies)
                {
                    // With onlyNearbyEnemies set, only factions that can attack this faction are
                    // counted. Otherwise every faction considered at war with it is counted. A
                    // faction that appears in more than one way adds its systems more than once.
                    StarSystemList.AddRange(faction.Get<FactionWars>()
                        .GetFactionsThatCanAttackThis()
                        .SelectMany(f => f.SystemList));
                }
                else
                {
                    StarSystemList.AddRange(WarDom.GetFactionsConsideredAtWarWith(faction)
                        .SelectMany(f => f.SystemList));
                }
            }

            var enemyStrength = GetStrength(StarSystemList, useMidStrength, useLinearSum);

            StarSystemList.Clear();

            return enemyStrength;
        }

        public float GetMedianKnownSovereignStrength(Character actor, bool useMidStrength = true, bool useLinearSum = false)
        {
            if (StarSystemList == null)
                StarSystemList = new List<StarSystem>();
            if (StrengthList == null)
                StrengthList = new List<float>();
            
            // A sovereign in a league is measured by its whole league. If two known factions share
            // a league, that league's strength is added once for each of them before the median is
            // taken.
            foreach(var faction in VisibilityDom.GetFactionsKnownBy(actor).Where(f => f.IsSovereign()))
            {
                if (faction.League == null)
                {
                    StarSystemList.AddRange(faction.SystemList);
                }
                else
                {
                    StarSystemList.AddRange(faction.League.FactionList.SelectMany(f => f.SystemList));
                }
                StrengthList.Add(GetStrength(StarSystemList, useMidStrength, useLinearSum));
                StarSystemList.Clear();
            }
            // The median is taken over one value per known sovereign. An actor that knows of no
            // sovereigns gets whatever Median returns for an empty list.
            var result = StrengthList.Median();
            StrengthList.Clear();
            return result;
        }
        
        private float GetStrength(IList<StarSystem> starSystemList, bool useMidStrength = true,
            bool useLinearSum = false)
        {
            var value = 0f;
            if (useLinearSum)
            {
                // The linear mode adds one term per system, so a house that rules several listed
                // systems is counted once for each of them.
                for (var index = 0; index < starSystemList.Count; index++)
                    value += GetMilitaryStrength(starSystemList[index].RulingHouse, useMidStrength);
            }
            else
            {
                value = GetNonLinearStrength(starSystemList, useMidStrength);
            }

            return value;
        }

        public float GetNonLinearStrength(IList<StarSystem> starSystemList, bool useMidStrength)
        {
            if (starSystemList.Count == 0)
                return 0;

            //Note: tweaks
            const float controlDropOff = 2;

            var averageStrength = 0f;
            for (var index = 0; index < starSystemList.Count; index++)
                averageStrength += GetMilitaryStrength(starSystemList[index].RulingHouse, useMidStrength);

            averageStrength /= starSystemList.Count;

            var value = 0f;
            var sum = 0f;
            var controlLevel = 1f;
            var controlStrength = 1f;
            var firstIteration = true;
            do
            {
                if (firstIteration)
                {
                    firstIteration = false;
                }
                else
                {
                    // From the second tier on, each tier is twice as large as the one before, and
                    // its weight is multiplied again by MilitaryDecayPerHop.
                    controlStrength *= MilitaryDom.MilitaryDecayPerHop;
                    controlLevel *= controlDropOff;
                }

                // Each tier adds average strength times its decay factor, counting at most the
                // systems still left. With 7 systems and a decay of d per hop, the tiers cover 1,
                // 2 and 4 systems, giving avg*(1 + 2d + 4d²). Ten equal systems are therefore
                // worth much less than ten times one.
                value += averageStrength * controlStrength * Math.Min(starSystemList.Count - sum, controlLevel);
                sum += controlLevel;
            } while (sum < starSystemList.Count);

            return value;
        }

        private float GetMilitaryStrength(House house, bool useMidStrength)
        {
            // For a ruling house, the mid estimate takes half of current strength plus full max
            // strength, then applies the ability bonus. The sum is not divided, so it can be up to
            // 1.5 times max strength.
            if (useMidStrength && house.IsRuling())
                return (MilitaryDom.GetStrength(house).Total * 0.5f + MilitaryDom.GetMaxStrength(house).Total)
                       * (1f + MilitaryDom.GetStrengthBonusFromMilAbility(house));

            return MilitaryDom.GetStrength(house).Total
                   * (1f + MilitaryDom.GetStrengthBonusFromMilAbility(house));
        }
    }
}
