/*
 * Represents a fleet gathered around a star system and led by one house. Membership and per-house
 * records are handled by a FleetBuildup, and strength is handled by a FleetMilitary. The
 * constructor builds the buildup first, passing the fleet itself as the house validator. It then
 * builds the military over that buildup and primes its cache, so every query, change and strength
 * call afterwards goes through these two helpers. The fleet's own IsValid rules can be chained
 * after an external validator. Removing participants and adding modifiers trigger Recalculate so
 * projected strength follows the change.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Military.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Text;
using log4net;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Military
{
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class Fleet : IValidator<House>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Fleet));

        private readonly Game Game;
        private readonly WarDom WarDom;
        private readonly MilitaryDom MilitaryDom;
        private readonly CoreDom CoreDom;
        private readonly CombatDom CombatDom;
        private readonly VisibilityDom VisibilityDom;
        /// <summary>
        /// Owns participants, commanders and modifiers; Military reads from it, so it must exist
        /// before Military is built.
        /// </summary>
        private readonly FleetBuildup Buildup;
        private readonly FleetMilitary Military;

        /// <summary>
        /// Fixed at construction; decides whether the defending location's ruling house may join in
        /// IsValid.
        /// </summary>
        public bool IsAttacking { get; private set; }
        public bool IsVictorious;
        public bool IsRetreating;

        /// <summary>
        /// Re-read on every access, so it follows succession in the leading house.
        /// </summary>
        public Character FleetLeader { get { return FleetLeadingHouse.GetCurrentHead(); } }
        /// <summary>
        /// The commander recorded for the leading house in the buildup, or null if none has been
        /// set.
        /// </summary>
        public Character Commander { get { return GetCommander(FleetLeadingHouse); } }
        public House FleetLeadingHouse { get { return Military.FleetLeadingHouse; } }
        /// <summary>
        /// Picks the entity the fleet acts for. A house that is not leading acts for itself, a
        /// leading house that is not archon acts for its faction, and an archon acts for its
        /// league.
        /// </summary>
        public Entity FleetLeadingEntity
        {
            get
            {
                if (FleetLeadingHouse.IsLeading() == false)
                {
                    return FleetLeadingHouse;
                }
                if (FleetLeadingHouse.IsArchon() == false)
                {
                    return FleetLeadingHouse.GetFaction();
                }
                return FleetLeadingHouse.GetLeague();
            }
        }
        public StarSystem Location { get { return Buildup.Location; } }
        public FleetStrength MercenaryStrength { get { return Military.MercenaryStrength; } }
        public FleetStrength ProjectedStrength { get { return Military.ProjectedStrength; } }
        public FleetStrength MaxProjectedStrength { get { return Military.MaxProjectedStrength; } }
        public IList<House> MemberHouseList { get { return Buildup.MemberHouseList; } }
        public IList<House> ParticipantHouseList { get { return Buildup.ParticipantHouseList; } }
        /// <summary>
        /// Read-only view over _AllyList, holding the head each house had when it was added.
        /// </summary>
        public IList<Character> AllyList { get; private set; }
        public IList<IFleetStrengthModifier> ModifierList { get { return Buildup.ModifierList; } }

        private readonly List<Character> _AllyList = new List<Character>();
        private IValidator<House> ParentValidator;

        public Fleet(Game game, House house, Character commander, StarSystem location, bool isAttacking = false)
        {
            Game = game;
            IsAttacking = isAttacking;
            WarDom = Game.Domains.Get<WarDom>();
            MilitaryDom = Game.Domains.Get<MilitaryDom>();
            CoreDom = Game.Domains.Get<CoreDom>();
            CombatDom = Game.Domains.Get<CombatDom>();
            VisibilityDom = Game.Domains.Get<VisibilityDom>();
            AllyList = _AllyList.AsReadOnly();
            // Order matters: Buildup adds the leading house while Military is still null, and
            // Military is built over the finished Buildup.
            Buildup = new FleetBuildup(Game, house, commander, location, this);
            Military = new FleetMilitary(Game, this, house, Buildup);
            Military.CheckUpdateCache();
        }

        public override string ToString()
        {
            return FleetLeader + "'s fleet around " + Location;
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure appends its reason, when a buffer is
        /// given, and returns false. Because of this, only one reason is ever written per call.
        /// </summary>
        bool IValidator<House>.IsValid(House house, LazyText invalidReason)
        {
            // Military is null only while the constructor is still building Buildup, so any house
            // checked in that window passes unconditionally.
            if (Military == null)
            {
                return true;
            }
            // The external validator runs first, so its rejection and reason take precedence over
            // the fleet's own rules.
            if (ParentValidator != null)
            {
                if (!ParentValidator.IsValid(house, invalidReason))
                {
                    return false;
                }
            }
            // An attacking fleet cannot recruit the house whose home system is the fleet's target
            // location.
            if (IsAttacking == true && house.HomeSystem == Location)
            {
                if (invalidReason != null)
                {
                    invalidReason.Append("The ruling house of the defending location cannot join the attacking fleet");
                }
                return false;
            }
            // A player-led fleet may only recruit houses whose home system is visible to the
            // player.
            if (FleetLeadingHouse.IsPlayerHouse() == true && VisibilityDom.IsVisible(house.HomeSystem) == false)
            {
                if (invalidReason != null)
                {
                    invalidReason.Append(Game.PlayerCharacter, " is not aware of the home system of ", house);
                }
                return false;
            }
            // An unknown head is still accepted when the house's direct master already belongs to
            // the fleet.
            if (FleetLeader.IsAwareOf(house.GetCurrentHead()) == false && IsDirectMasterMember(house) == false)
            {
                if (invalidReason != null)
                {
                    invalidReason.Append(FleetLeader, " is not aware of the current head of ", house);
                }
                return false;
            }
            // The war check applies only when both the candidate and the fleet's leading house are
            // leading houses.
            if (house.IsLeading() == true && FleetLeadingHouse.IsLeading() == true)
            {
                var faction = house.GetFaction();
                var fleetFaction = FleetLeader.GetFaction();
                if (WarDom.AreAtWar(faction, fleetFaction) == true)
                {
                    if (invalidReason != null)
                    {
                        invalidReason.Append(fleetFaction, " is at war with ", faction);
                    }
                    return false;
                }
            }
            if (CombatDom.AssignPersonnel.CanAssignAnyPersonnel(Location, house) == false)
            {
                if (invalidReason != null)
                {
                    invalidReason.Append(house, " has no character that is available to be their military's commander");
                }
                return false;
            }
            return true;
        }

        public PooledList<House> GetAddableHouses()
        {
            return Buildup.GetAddableHouses();
        }
        public bool IsInRange(House house)
        {
            // The limit 4 equals FleetBuildup.MaxSupplyDistance; a house at distance 4 is in
            // range, at 5 it is not.
            return GetDistanceFromLocation(house) <= 4;
        }
        /// <summary>
        /// Unlike the distance overload, this asks the territory for the full list of valid
        /// candidates outside excludeList and checks membership.
        /// </summary>
        public bool IsInRange(House house, IList<House> excludeList)
        {
            if (house == null)
            {
                throw new ArgumentNullException("house");
            }
            if (excludeList == null)
            {
                throw new ArgumentNullException("excludeList");
            }
            return Buildup.GetAllPossibleParticipants(excludeList).Contains(house);
        }
        /// <summary>
        /// The caller owns the returned pooled list.
        /// </summary>
        public PooledList<House> GetAllHousesInRange(IList<House> excludeList = null, bool includeInvalid = false)
        {
            return Buildup.GetAllPossibleParticipants(excludeList, includeInvalid);
        }

        public bool IsMember(House house)
        {
            return Buildup.IsMember(house);
        }
        public bool IsParticipant(House house)
        {
            return Buildup.IsParticipant(house);
        }
        /// <summary>
        /// False for a house without a master; true only when that direct master is a member.
        /// </summary>
        public bool IsDirectMasterMember(House house)
        {
            var master = CoreDom.Traversal.GetMaster(house);
            return master != null && IsMember(master);
        }

        public bool CanAdd(House house, LazyText invalidReason = null)
        {
            return Buildup.CanAdd(house, invalidReason);
        }
        public bool CanAddAsParticipant(House house)
        {
            return Buildup.CanAddAsParticipant(house);
        }
        /// <summary>
        /// Throws on null arguments or when vassalHouse is not under the given master; otherwise
        /// the buildup decides.
        /// </summary>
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
            return Buildup.CanAddVassalAsParticipantIfAddMaster(directOrIndirectMasterHouse, vassalHouse);
        }
        /// <summary>
        /// The ally list grows only when the buildup reports a change; strength is not recalculated
        /// here.
        /// </summary>
        public void Add(House house)
        {
            if (Buildup.Add(house))
            {
                _AllyList.Add(house.GetCurrentHead());
            }
        }
        public void SetExternalValidator(IValidator<House> validator)
        {
            ParentValidator = validator;
        }

        /// <summary>
        /// Refuses null and the leading house; recalculates only when a participant was actually
        /// removed.
        /// </summary>
        public bool RemoveParticipant(House house)
        {
            if (house != null && FleetLeadingHouse != house)
            {
                _AllyList.Remove(house.GetCurrentHead());
                if (Buildup.RemoveParticipant(house) == true)
                {
                    Recalculate();
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Takes the leader out of the participants while leaving it as leading house and leaving
        /// the ally list untouched.
        /// </summary>
        public void RemoveLeaderAsParticipant()
        {
            if (Buildup.RemoveParticipant(FleetLeadingHouse) == true)
            {
                Recalculate();
            }
        }

        public void AddMercenaryStrength(FleetStrength value)
        {
            Military.AddMercenaryStrength(value);
        }

        /// <summary>
        /// The buildup ignores this for a house that is neither the leader nor a participant.
        /// </summary>
        public void SetCommander(House house, Character character)
        {
            Buildup.SetCommander(house, character);
        }
        public Character GetCommander(House house)
        {
            return Buildup.GetCommander(house);
        }
        public FleetStrength GetStrengthOnAdd(House house)
        {
            return Buildup.GetStrengthOnAdd(house);
        }
        public void RemoveCommander(House house)
        {
            Buildup.SetCommander(house, null);
        }

        /// <summary>
        /// A fleet-wide modifier is logged as a change record, but the per-house overload below is
        /// not; both recalculate afterwards.
        /// </summary>
        public void AddModifier(IFleetStrengthModifier modifier)
        {
            Game.Events.AddChangeRecord("Fleet.ModifierRecord", FleetLeader, Location, modifier);
            Buildup.AddModifier(modifier);
            Recalculate();
        }
        public void AddModifier(IFleetStrengthModifier modifier, House house)
        {
            Buildup.AddModifier(modifier, house);
            Recalculate();
        }

        /// <summary>
        /// Strength is measured against the location's ruling house; a system with no ruling house
        /// yields FleetStrength.Zero.
        /// </summary>
        public FleetStrength CalculateRelevantStrength(StarSystem location, IFleetStrengthModifier additionalModifier = null)
        {
            if (location.RulingHouse != null)
            {
                return Military.CalculateEffectiveStrength(location.RulingHouse, additionalModifier);
            }
            return FleetStrength.Zero;
        }

        public LazyText ExplainStrength(bool showFullExplanation = true)
        {
            return Military.ExplainProjectedStrength(showFullExplanation);
        }
        public LazyText ExplainRelevantStrength(StarSystem starSystem, bool showStrengthCaveat, IFleetStrengthModifier additionalModifier)
        {
            return Military.ExplainEffectiveStrength(starSystem.RulingHouse, showStrengthCaveat, additionalModifier);
        }

        public FleetStrength CalculateEffectiveMercenaryStrength(FleetStrength strength)
        {
            return Military.CalculateEffectiveStrength(strength);
        }

        /// <summary>
        /// The damage methods forward to Military, which splits damage over houses, one house or
        /// the mercenary share.
        /// </summary>
        public void ApplyDamage(FleetStrength amount)
        {
            Military.ApplyDamage(amount);
        }
        public void ApplyDamage(House house, FleetStrength amount)
        {
            Military.ApplyDamage(house, amount);
        }
        public void ApplyMercenaryDamage(FleetStrength amount)
        {
            Military.ApplyMercenaryDamage(amount);
        }
        public void Recalculate()
        {
            Military.Recalculate();
        }

        public float GetFractionOfMilitarySupplied(House house)
        {
            return Military.GetFractionOfMilitarySupplied(house);
        }

        /// <summary>
        /// Measured from the house's home system to the fleet's initial system within the
        /// territory.
        /// </summary>
        public int GetDistanceFromLocation(House house)
        {
            return Buildup.GetDistanceFromLocation(house);
        }
    }
}
