/*
 * Wraps one side's combat plan so display code can read that side's fleet: its leader, commander,
 * strength, location and surrounding houses, each returned as a view from the game's view manager.
 * Get takes an instance from a pool and binds the plan, an optional buildup controller and two
 * domains. OnRelease clears those references before the instance goes back to the pool. Every
 * property and method reads through the bound plan, so a view is only usable between Get and its
 * release.
 */
using System;
using log4net;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Views;

namespace Telmetra.StarDynasties.Engine.Simulation.Military {
    [AutoResetOnRelease]
    public class FleetView : DisposablePooledObject {
        private static readonly log4net.ILog Log = log4net.LogManager
            .GetLogger(typeof (FleetView));

        /// <summary>
        /// Source of both the fleet and the game; the private Fleet and Game properties below read
        /// straight through it.
        /// </summary>
        private CombatPlanForSide Plan;
        private CoreDom CoreDom;
        private CombatDom CombatDom;

        private CombatBuildupController Buildup;

        /// <summary>
        /// Takes a pooled instance, or builds one with the private constructor, and fills every
        /// field. The buildup may stay null, which turns off the late reinforcement modifier in the
        /// strength methods.
        /// </summary>
        internal static FleetView Get(CombatPlanForSide plan, CombatBuildupController buildup = null) {
            FleetView view = Get<FleetView>(() => new FleetView(), 128);
            view.Plan = plan;
            view.Buildup = buildup;
            view.CoreDom = plan.Game.Domains.Get<CoreDom>();
            view.CombatDom = plan.Game.Domains.Get<CombatDom>();
            return view;
        }

        public bool IsPlayerAllied {
            get { return Fleet.IsMember(Game.PlayerHouse); }
        }

        public CharacterView Leader {
            get { return Game.ViewManager.GetView<CharacterView>(Fleet.FleetLeader); }
        }

        public CharacterView Commander {
            get { return Game.ViewManager.GetView<CharacterView>(Fleet.Commander); }
        }

        public FleetStrength Strength {
            get { return Fleet.ProjectedStrength; }
        }

        public FleetStrength MercenaryStrength {
            get { return Fleet.MercenaryStrength; }
        }

        public StarSystemView Location {
            get { return Game.ViewManager.GetView<StarSystemView>(Fleet.Location); }
        }

        private Game Game {
            get { return Plan.Game; }
        }

        private Fleet Fleet {
            get { return Plan.Fleet; }
        }

        private FleetView() {
        }

        /// <summary>
        /// Clears each field set in Get so an idle pooled instance holds no plan, domains or
        /// controller.
        /// </summary>
        protected override void OnRelease() {
            base.OnRelease();
            Plan = null;
            CoreDom = null;
            CombatDom = null;
            Buildup = null;
        }

        /// <summary>
        /// The list comes from a pool and is not disposed here, so the caller holds it. With
        /// excludeFleetLeader set, the ally equal to the fleet leader is skipped.
        /// </summary>
        public PooledList<CharacterView> GetAllies(bool excludeFleetLeader = false) {
            PooledList<CharacterView> list = PooledList<CharacterView>.Get(Fleet.AllyList.Count);
            for (int i = 0; i < Fleet.AllyList.Count; i++) {
                if (!excludeFleetLeader || Fleet.AllyList[i] != Fleet.FleetLeader) {
                    list.Add(Game.ViewManager.GetView<CharacterView>(Fleet.AllyList[i]));
                }
            }
            return list;
        }

        public PooledList<CharacterView> GetParticipants(bool excludeFleetCommander = false) {
            PooledList<CharacterView> list = PooledList<CharacterView>.Get(Fleet.ParticipantHouseList.Count);
            for (int i = 0; i < Fleet.ParticipantHouseList.Count; i++) {
                if (!excludeFleetCommander || Fleet.ParticipantHouseList[i] != Fleet.FleetLeadingHouse) {
                    // A participant house with no commander adds nothing, so the result can be
                    // shorter than the participant list.
                    Character commander = Fleet.GetCommander(Fleet.ParticipantHouseList[i]);
                    if (commander != null) {
                        list.Add(Game.ViewManager.GetView<CharacterView>(commander));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Collects the current head of each member house that is not a participant; with the flag
        /// set, the fleet's leading house is also left out.
        /// </summary>
        public PooledList<CharacterView> GetNonParticipantMembers(bool excludeFleetCommander = false) {
            PooledList<CharacterView> list = PooledList<CharacterView>.Get(Fleet.MemberHouseList.Count);
            for (int i = 0; i < Fleet.MemberHouseList.Count; i++) {
                if (!Fleet.IsParticipant(Fleet.MemberHouseList[i])) {
                    if (!excludeFleetCommander || Fleet.MemberHouseList[i] != Fleet.FleetLeadingHouse) {
                        list.Add(
                            Game.ViewManager.GetView<CharacterView>(Fleet.MemberHouseList[i].GetCurrentHead()));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Home systems are gathered in a fixed order: every house in range, then addable houses,
        /// then this fleet's leading house, then the opposing fleet's leading house. The set stops
        /// the last three steps from repeating a system already added.
        /// </summary>
        public PooledList<StarSystemView> GetAllRelevantHomeSystems() {
            PooledList<StarSystemView> list = PooledList<StarSystemView>.Get(115);
            using (PooledHashSet<StarSystem> set = PooledHashSet<StarSystem>.Get())
            using (PooledList<House> allHousesInRange = Fleet.GetAllHousesInRange(null, true))
            using (PooledList<House> addableHouses = Plan.GetAddableHouses()) {
                for (int i = 0; i < allHousesInRange.Count; i++) {
                    set.Add(allHousesInRange[i].HomeSystem);
                    list.Add(Game.ViewManager.GetView<StarSystemView>(allHousesInRange[i].HomeSystem));
                }
                for (int i = 0; i < addableHouses.Count; i++) {
                    if (set.Add(addableHouses[i].HomeSystem)) {
                        list.Add(Game.ViewManager.GetView<StarSystemView>(addableHouses[i].HomeSystem));
                    }
                }
                if (set.Add(Fleet.FleetLeadingHouse.HomeSystem)) {
                    list.Add(Game.ViewManager.GetView<StarSystemView>(Fleet.FleetLeadingHouse.HomeSystem));
                }
                // For example, when the opposing leader's home system already came in through the
                // range list, set.Add returns false and nothing is appended.
                if (set.Add(Plan.OpponentFleet.FleetLeadingHouse.HomeSystem)) {
                    list.Add(
                        Game.ViewManager.GetView<StarSystemView>(Plan.OpponentFleet.FleetLeadingHouse.HomeSystem));
                }
            }
            return list;
        }

        /// <summary>
        /// Both checks use the ruling house of the given system: the plan must allow asking it, and
        /// the fleet must accept it as a participant.
        /// </summary>
        public bool IsPossibleParticipant(StarSystemView location) {
            return Plan.CanBeAsked(location.StarSystem.RulingHouse) &&
                   Fleet.CanAddAsParticipant(location.StarSystem.RulingHouse);
        }

        /// <summary>
        /// The fleet only needs to accept the ruling house as a member, not as a participant.
        /// </summary>
        public bool IsPossibleMember(StarSystemView location) {
            return Plan.CanBeAsked(location.StarSystem.RulingHouse) &&
                   Fleet.CanAdd(location.StarSystem.RulingHouse);
        }

        /// <summary>
        /// Returns false at the first failed check. invalidReason may be null, and then no text is
        /// written here.
        /// </summary>
        public bool IsPossibleEventualMember(StarSystemView location, LazyText invalidReason) {
            if (!Plan.CanBeAsked(location.StarSystem.RulingHouse, invalidReason)) {
                return false;
            }
            // The ruler must be among the houses the fleet can reach, with the opposing fleet's
            // members passed in. Otherwise the reason text names the ruler, the combat's star
            // system and this fleet's leader.
            if (!Fleet.GetAllHousesInRange(Plan.OpponentFleet.MemberHouseList, false).Contains(location.StarSystem.RulingHouse)) {
                if (invalidReason != null) {
                    invalidReason
                        .Append(LazyText.Get(location.RulingHouse).UpperFirst())
                        .Append(" does not have access to ")
                        .Append(Plan.CombatContext.StarSystem)
                        .Append(" through territory allied to ")
                        .Append(Plan.Fleet.FleetLeader)
                        .Append(" in this combat");
                }
                return false;
            }
            return true;
        }

        public bool IsParticipant(StarSystemView location) {
            return Fleet.IsParticipant(location.StarSystem.RulingHouse);
        }

        public bool IsMember(StarSystemView location) {
            return Fleet.IsMember(location.StarSystem.RulingHouse);
        }

        /// <summary>
        /// The modifier is passed only for a defending side whose buildup controller reports that
        /// the attacker has launched. For an attacker, for a missing controller, or before launch,
        /// null is passed.
        /// </summary>
        public FleetStrength CalculateParticipationStrength(StarSystemView location) {
            return Fleet.CalculateRelevantStrength(location.StarSystem,
                !Plan.IsAttacker && Buildup != null && Buildup.HasAttackerLaunched
                    ? CombatDom.RevisedCombatBuildup.JoinRequest.LateReinforcementModifier
                    : null);
        }

        public LazyText ExplainStrength() {
            return Fleet.ExplainStrength(true);
        }

        public LazyText ExplainParticipationStrength(StarSystemView location) {
            StarSystem starSystem = location.StarSystem;
            // The flag is true when the system's ruler belongs to neither fleet, or to this fleet
            // while it has no commander. A ruler in the opposing fleet, or in this fleet when it
            // has a commander, gives false.
            return Fleet.ExplainRelevantStrength(location.StarSystem,
                (!Fleet.IsMember(starSystem.RulingHouse) &&
                 !Plan.OpponentFleet.IsMember(starSystem.RulingHouse)) ||
                (Fleet.IsMember(starSystem.RulingHouse) && Fleet.Commander == null),
                !Plan.IsAttacker && Buildup != null && Buildup.HasAttackerLaunched
                    ? CombatDom.RevisedCombatBuildup.JoinRequest.LateReinforcementModifier
                    : null);
        }

        public bool IsDirectMasterMember(StarSystemView location) {
            return Fleet.IsDirectMasterMember(location.StarSystem.RulingHouse);
        }
    }
}
