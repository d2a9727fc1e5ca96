/*
 * Fills a gathering's guest list, one accepted house at a time. For each house it always adds the
 * current head, then up to a quota of extra guests set by the house type. Extras come in a fixed
 * order of priority: security, then the ruler's spouse, then military, then one council minister.
 * Candidates away from the home system or under arrest are often passed over.
 */
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.HealthSys;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.Logic
{
    class ChooseGuests
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (ChooseGuests));

        readonly Game Game;
        private readonly RolesDom RolesDom;
        private readonly PersonalDom PersonalDom;

        public ChooseGuests(Game game)
        {
            Game = game;
            RolesDom = Game.Domains.Get<RolesDom>();
            PersonalDom = Game.Domains.Get<PersonalDom>();
        }


        /// <summary>
        /// Walks the accepted houses in list order, so guests are added grouped by house.
        /// </summary>
        public void Choose(Gathering gathering)
        {
            for (int i = 0; i < gathering.AcceptedHouseList.Count; i++)
            {
                var house = gathering.AcceptedHouseList[i];
                gathering.AddGuest(house.GetCurrentHead());
                this.Choose(gathering, house);
            }
        }

        private void Choose(Gathering gathering, House house)
        {
            // The pooled list holds at most the quota of extras and goes back to the pool once
            // they have been copied into the gathering.
            using (var guestList = PooledList<Character>.Get(4))
            {
                AppendGuests(house, guestList);

                Log.Debug($"Guests of {house}: {guestList.ToSeriesSentencePart()}");

                for (int i = 0; i < guestList.Count; i++)
                {
                    gathering.AddGuest(guestList[i]);
                }
            }
        }

        /// <summary>
        /// Appends extras to the given list and returns that same list. Each step returns as soon
        /// as the quota is reached, so the result never holds more than the quota of new entries.
        /// For example, with a quota of 2, a security chief and an eligible spouse, the result is
        /// chief and spouse, and military is never looked at.
        /// </summary>
        public IList<Character> AppendGuests(House house, IList<Character> guestList)
        {
            // The quota is compared only for equality, so a quota of 0 returns before any
            // guest is added.
            int numAdded = 0;
            int numAdditionalGuests = GetNumAdditionalGuest(house);
            if (numAdditionalGuests == 0)
            {
                return guestList;
            }

            // A seated security chief is added with no arrest or location check. The best-skilled
            // fallback must be free and at the home system.
            var securityChief = RolesDom.GetCouncilMember(house, HouseRole.Security);
            if (securityChief != null)
            {
                guestList.Add(securityChief);
                numAdded++;
                if (numAdded == numAdditionalGuests)
                {
                    return guestList;
                }
            }
            else
            {
                var securityAdvisor = RolesDom.GetBestMemberInSkill(house, HouseRole.Security, true);
                if (securityAdvisor != null && !securityAdvisor.IsUnderArrest() && securityAdvisor.Location == house.HomeSystem)
                {
                    guestList.Add(securityAdvisor);
                    numAdded++;
                    if (numAdded == numAdditionalGuests)
                    {
                        return guestList;
                    }
                }
            }


            // The spouse must also not be ill. The Contains check skips a spouse who was already
            // added for security.
            var ruler = house.GetCurrentHead();
            var spouse = PersonalDom.GetSpouse(ruler);
            if (spouse != null)
            {
                if (!spouse.IsIll() && !spouse.IsUnderArrest() && !guestList.Contains(spouse) && spouse.Location == house.HomeSystem)
                {
                    guestList.Add(spouse);
                    numAdded++;
                    if (numAdded == numAdditionalGuests)
                    {
                        return guestList;
                    }
                }
            }

            // The else branch also runs when the military chief exists but is already in the list,
            // and then tries the best-skilled military member instead.
            var militaryChief = RolesDom.GetCouncilMember(house, HouseRole.Military);
            if (militaryChief != null && !guestList.Contains(militaryChief))
            {
                guestList.Add(militaryChief);
                numAdded++;
                if (numAdded == numAdditionalGuests)
                {
                    return guestList;
                }
            }
            else
            {
                var militaryAdvisor = RolesDom.GetBestMemberInSkill(house, HouseRole.Military, true);
                if (militaryAdvisor != null && ! militaryAdvisor.IsUnderArrest() && !guestList.Contains(militaryAdvisor) && militaryAdvisor.Location == house.HomeSystem)
                {
                    guestList.Add(militaryAdvisor);
                    numAdded++;
                    if (numAdded == numAdditionalGuests)
                    {
                        return guestList;
                    }
                }
            }

            // Only seated ministers of these three roles are candidates; there is no skill-based
            // fallback here.
            var council = new List<Character>();
            var adminMinister = RolesDom.GetCouncilMember(house, HouseRole.Administration);
            var diplomacyMinister = RolesDom.GetCouncilMember(house, HouseRole.Diplomacy);
            var techMinister = RolesDom.GetCouncilMember(house, HouseRole.Technology);
            if (adminMinister != null)
            {
                council.Add(adminMinister);
            }

            if (diplomacyMinister != null)
            {
                council.Add(diplomacyMinister);
            }

            if (techMinister != null)
            {
                council.Add(techMinister);
            }

            // At most one minister is tried. If the pick is already listed, nothing is added and
            // the method ends anyway.
            if (council.Count > 0)
            {
                var selectedMinister = council[Game.Random.Next(council.Count - 1)];
                if (!guestList.Contains(selectedMinister))
                {
                    guestList.Add(selectedMinister);
                    numAdded++;
                    return guestList;
                }
            }

            return guestList;
        }

        /// <summary>
        /// Ruling, Leading and Archon houses get their own quota from Gathering; any other house
        /// type gets 0, and then only its head attends.
        /// </summary>
        private int GetNumAdditionalGuest(House house)
        {
            var houseType = house.GetHouseType();
            if (houseType == HouseType.Ruling)
            {
                return Gathering.AdditionalGuestsRuler;
            }
                
            if (houseType == HouseType.Leading)
            {
                return Gathering.AdditionalGuestsLeader;
            }

            if (houseType == HouseType.Archon)
            {
                return Gathering.AdditionalGuestsArchon;
            }

            return 0;
        }
    }
}
