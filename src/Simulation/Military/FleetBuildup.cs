/*
 * Tracks which houses make up a fleet around a starting system. A PoliticalContiguousTerritory
 * limited to MaxSupplyDistance holds the wider member set. A separate participant set and list
 * hold only houses whose home systems lie inside its physical territory. Per-house records
 * (commander, strength at joining, house-specific modifiers) live in a dictionary of structs keyed
 * by house. Each update reads the struct, changes the copy and writes it back. Fleet-wide
 * modifiers are kept in their own list, exposed read-only.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Military.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Text;
using log4net;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Military
{
    internal class FleetBuildup
    {
        /// <summary>
        /// Passed to the territory as its range; Fleet.IsInRange compares against the same value.
        /// </summary>
        public const int MaxSupplyDistance = 4;

        private static readonly ILog Log = LogManager.GetLogger(typeof(FleetBuildup));

        private readonly Game Game;
        private readonly CoreDom CoreDom;
        private readonly House FleetLeadingHouse;
        private readonly PoliticalContiguousTerritory PoliticalTerritory;
        /// <summary>
        /// A value type: every change is made on a copy and must be stored back into HouseDataMap.
        /// </summary>
        private struct HouseData 
        { 
            public Character Commander;
            public FleetStrength StrengthOnAdd;
            public List<IFleetStrengthModifier> HouseStrengthModifierList;
        }

        public StarSystem Location { get { return PoliticalTerritory.InitialSystem; } }
        public IList<House> MemberHouseList { get { return PoliticalTerritory.HouseList; } }
        public IList<House> ParticipantHouseList { get; private set; }
        public IList<IFleetStrengthModifier> ModifierList { get; private set; }

        /// <summary>
        /// The list keeps join order and the set gives fast lookup; Add and RemoveParticipant
        /// update both together.
        /// </summary>
        private readonly List<House> _ParticipantHouseList = new List<House>();
        private readonly HashSet<House> ParticipantHouseSet = new HashSet<House>();
        /// <summary>
        /// Entries are not removed by RemoveParticipant, so a removed house keeps its commander and
        /// strength snapshot.
        /// </summary>
        private readonly Dictionary<House, HouseData> HouseDataMap = new Dictionary<House, HouseData>();
        private readonly List<IFleetStrengthModifier> _ModifierList = new List<IFleetStrengthModifier>();

        /// <summary>
        /// Throws when houseValidator is null; the leading house is added before anything else.
        /// </summary>
        public FleetBuildup(Game game, House fleetLeadingHouse, Character commander, StarSystem location, IValidator<House> houseValidator)
        {
            if (houseValidator == null)
            {
                throw new ArgumentNullException("houseValidator");
            }
            Game = game;
            FleetLeadingHouse = fleetLeadingHouse;
            CoreDom = Game.Domains.Get<CoreDom>();
            PoliticalTerritory = new PoliticalContiguousTerritory(Game, location, MaxSupplyDistance, houseValidator);
            ParticipantHouseList = _ParticipantHouseList.AsReadOnly();
            ModifierList = _ModifierList.AsReadOnly();
            Add(fleetLeadingHouse);
            // we then need to set their commander
            if (commander != null)
            {
                SetCommander(FleetLeadingHouse, commander);
            }
        }

        public bool IsMember(House house)
        {
            return PoliticalTerritory.Contains(house);
        }
        public bool IsParticipant(House house)
        {
            return ParticipantHouseSet.Contains(house);
        }

        /// <summary>
        /// An existing participant is rejected with a reason. A member whose home system already
        /// lies in the physical territory is accepted with no further checks. Any other house is
        /// left to the territory.
        /// </summary>
        public bool CanAdd(House house, LazyText invalidReason)
        {
            if (IsParticipant(house) == true)
            {
                if (invalidReason != null)
                {
                    invalidReason.Append(house, " is already a participant in the fleet");
                }
                return false;
            }

            if (PoliticalTerritory.Contains(house) && PoliticalTerritory.IsInPhysicalTerritory(house.HomeSystem))
            {
                return true;
            }

            return PoliticalTerritory.CanAdd(house, invalidReason);
        }       
        /// <summary>
        /// Same order as CanAdd without a reason; the last check is whether the house would lie in
        /// physical territory once added.
        /// </summary>
        public bool CanAddAsParticipant(House house)
        {
            if (IsParticipant(house) == true)
            {
                return false;
            }
            if (PoliticalTerritory.Contains(house) && PoliticalTerritory.IsInPhysicalTerritory(house.HomeSystem))
            {
                return true;
            }
            return PoliticalTerritory.IsInPhysicalTerritoryIfAdded(house);
        }
        public bool CanAddVassalAsParticipantIfAddMaster(House directOrIndirectMasterHouse, House vassalHouse)
        {
            if (directOrIndirectMasterHouse == null)
            {
                throw new ArgumentNullException("directOrIndirectMasterHouse");
            }
            if (vassalHouse == null)
            {
                throw new ArgumentNullException("vassalHouse");
            }
            if (CoreDom.Traversal.IsDirectOrIndirectMaster(directOrIndirectMasterHouse, vassalHouse) == false)
            {
                throw new InvalidOperationException(vassalHouse + " is not a direct or indirect vassal of " + directOrIndirectMasterHouse);
            }
            // Returns false when the master is already a member or the vassal is already a
            // participant.
            if (IsMember(directOrIndirectMasterHouse) == true || IsParticipant(vassalHouse) == true)
            {
                return false;
            }
            return PoliticalTerritory.IsInPhysicalTerritoryAndAddableIfMasterIsAdded(
                directOrIndirectMasterHouse, 
                vassalHouse);
        }

        /// <summary>
        /// A house can join the territory while its home system stays outside the physical
        /// territory; then this returns true but the house is not a participant.
        /// </summary>
        public bool Add(House house)
        {
            bool hasAdded = false;
            if (IsParticipant(house) == false)
            {
                // hasAdded starts false, so this is the territory's own result.
                hasAdded |= PoliticalTerritory.Add(house);
                if (PoliticalTerritory.IsInPhysicalTerritory(house.HomeSystem) == true)
                {
                    hasAdded = true;
                    ParticipantHouseSet.Add(house);
                    _ParticipantHouseList.Add(house);
                    HouseData data;
                    // Existing data is kept and only StrengthOnAdd is refreshed, so a house
                    // removed and re-added keeps its commander but gets a new strength snapshot.
                    if (HouseDataMap.TryGetValue(house, out data) == false)
                    {
                        data = new HouseData();
                    }
                    data.StrengthOnAdd = house.Get<HouseMilitary>().Strength;
                    HouseDataMap[house] = data;
                }
            }
            return hasAdded;
        }
        /// <summary>
        /// Only the participant set and list change; the house stays a territory member and keeps
        /// its data.
        /// </summary>
        public bool RemoveParticipant(House house)
        {
            if (ParticipantHouseSet.Remove(house) == true)
            {
                _ParticipantHouseList.Remove(house);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Combines addable ruling houses from the territory with contained houses in physical
        /// territory that are not yet participants; the caller owns the result.
        /// </summary>
        public PooledList<House> GetAddableHouses()
        {
            var addableHouseList = PooledList<House>.Get(115);
            PoliticalTerritory.AppendAddableRulingHouses(addableHouseList);
            // The using block returns the temporary list once copied.
            using (var localHouseList = PoliticalTerritory.GetContainedHousesInPhysicalTerritory())
            {
                for (int i = 0; i < localHouseList.Count; ++i)
                {
                    if (ParticipantHouseSet.Contains(localHouseList[i]) == false)
                    {
                        addableHouseList.Add(localHouseList[i]);
                    }
                }
            }
            return addableHouseList;
        }
        public PooledList<House> GetAllPossibleParticipants(IList<House> excludeList = null, bool includeInvalid = false)
        {
            return PoliticalTerritory.GetAllInRange(excludeList, includeInvalid);
        }

        /// <summary>
        /// Ignored silently for any house that is neither leader nor participant.
        /// </summary>
        public void SetCommander(House house, Character commander)
        {
            if (house != FleetLeadingHouse && IsParticipant(house) == false)
            {
                return;
            }
            HouseData data;
            if (HouseDataMap.TryGetValue(house, out data) == false)
            {
                data = new HouseData();
            }
            data.Commander = commander;
            HouseDataMap[house] = data;
        }
        public Character GetCommander(House house)
        {
            HouseData data;
            if (HouseDataMap.TryGetValue(house, out data) == false)
            {
                return null;
            }
            return data.Commander;
        }
        /// <summary>
        /// Throws only when no entry exists; a house given a commander or modifier before being
        /// added returns the default strength instead.
        /// </summary>
        public FleetStrength GetStrengthOnAdd(House house)
        {
            HouseData data;
            if (HouseDataMap.TryGetValue(house, out data) == false)
            {
                throw new ArgumentException("That house has not been added to the fleet");
            }
            return data.StrengthOnAdd;
        }

        public int GetDistanceFromLocation(House participantHouse)
        {
            return PoliticalTerritory.GetDistanceFromInitial(participantHouse.HomeSystem);
        }

        public void AddModifier(IFleetStrengthModifier modifier)
        {
            _ModifierList.Add(modifier);
        }
        /// <summary>
        /// Affects fleet-wide modifiers only; per-house lists are untouched.
        /// </summary>
        public void RemoveModifiers(Func<IFleetStrengthModifier, bool> predicate)
        {
            _ModifierList.RemoveAll(predicate);
        }
        /// <summary>
        /// The per-house list is created on first use and the updated struct is written back,
        /// creating an entry if none existed.
        /// </summary>
        public void AddModifier(IFleetStrengthModifier modifier, House house)
        {
            HouseData data;
            if (HouseDataMap.TryGetValue(house, out data) == false)
            {
                data = new HouseData();
            }
            if (data.HouseStrengthModifierList == null)
            {
                data.HouseStrengthModifierList = new List<IFleetStrengthModifier>();
            }
            data.HouseStrengthModifierList.Add(modifier);
            HouseDataMap[house] = data;
        }
        public IList<IFleetStrengthModifier> AppendModifiers(House house, IList<IFleetStrengthModifier> modifierList)
        {
            HouseData data;
            if (HouseDataMap.TryGetValue(house, out data) == true)
            {
                modifierList.AddFromList(data.HouseStrengthModifierList);
            }
            return modifierList;
        }
        public PooledList<IFleetStrengthModifier> GetModifiers(House house)
        {
            // AppendModifiers returns the list it was given, so the cast yields the same pooled
            // list, which the caller owns.
            return AppendModifiers(house, PooledList<IFleetStrengthModifier>.Get(16)) as PooledList<IFleetStrengthModifier>;
        }
    }
}
