/*
 * Wraps a StarSystem model as a read-only view for callers outside the simulation, turning related
 * models (houses, rulers, factions, leagues, nearby systems) into their own view types through
 * GetView. Most reads call ConfirmState before touching the model, then either read the StarSystem
 * directly or ask a domain from Game.Domains (visibility, politics, state, economy, military, core
 * traversal). Historical questions go through the *AtTime overrides, which EntityView declares so
 * that any entity view can be asked for its related character, house, system, faction and league
 * at a given WorldTime. The Append* methods fill a caller's list, or one taken from PooledList,
 * instead of returning lazy sequences.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Text;
using System.Linq;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation.Military.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Components;

namespace Telmetra.StarDynasties.Engine.Views
{
    using DomainComponentModel;
    using Views;

    public class StarSystemView : EntityView
    {
        #region Properties

        /// <summary>
        /// Direct cast, so a model of any other type throws InvalidCastException here instead of
        /// yielding null.
        /// </summary>
        internal StarSystem StarSystem { get { return (StarSystem)Model; } }

        /// <summary>
        /// ID, X and Y read the model without calling ConfirmState, unlike the other properties
        /// below.
        /// </summary>
        public int ID { get { return StarSystem.ID; } }
        public float X { get { return StarSystem.X; } }
        public float Y { get { return StarSystem.Y; } }
        public override bool IsVisible { get { ConfirmState(); return Game.Domains.Get<VisibilityDom>().IsVisible(StarSystem); } }
        public HouseView RulingHouse { get { ConfirmState(); return GetView<HouseView>(StarSystem.RulingHouse); } }
        public CharacterView CurrentRuler { get { ConfirmState(); return GetView<CharacterView>(StarSystem.GetCurrentRuler()); } }
        public CharacterView LegalRuler { get { ConfirmState(); return GetView<CharacterView>(StarSystem.GetLegalRuler()); } }
        public CharacterView CurrentLeader { get { ConfirmState(); return GetView<CharacterView>(StarSystem.GetCurrentLeader()); } }
        public bool IsPopulated { get { ConfirmState(); return StarSystem.IsPopulated(); } }
        public FactionView Faction { get { ConfirmState(); return GetView<FactionView>(StarSystem.Faction); } }
        /// <summary>
        /// When the system has no Faction, this falls back to the ContainingFaction held by its
        /// StarSystemPolitics component, so it can return a faction view where Faction would not.
        /// </summary>
        public FactionView FactionEvenIfEmpty { get { ConfirmState(); return GetView<FactionView>(StarSystem.Faction ?? StarSystem.Get<StarSystemPolitics>().ContainingFaction); } }
        public LeagueView League { get { ConfirmState(); return GetView<LeagueView>(StarSystem.GetLeague()); } }
        public bool IsCapitalSystem { get { ConfirmState(); return StarSystem.IsCapitalSystem(); } }
        public int InfrastructureLevel { get { ConfirmState(); return StarSystem.Get<StarEconomy>().InfrastructureLevel; } }
        public bool IsColonized { get { ConfirmState(); return StarSystem.IsColonized; } }
        /// <summary>
        /// Select is deferred, so ConfirmState runs when the property is read but each HouseView is
        /// only built while the caller enumerates the result.
        /// </summary>
        [System.Obsolete("Use AppendResidentHouses(IList<HouseView>) instead")]
        public IEnumerable<HouseView> ResidentHouses { get { ConfirmState(); return StarSystem.ResidentHouseList.Select(s => GetView<HouseView>(s)); } }
        public IEnumerable<StarSystemView> LinkedSystems { get { ConfirmState(); return StarSystem.LinkedSystemList.Select(s => GetView<StarSystemView>(s)); } }
        [System.Obsolete("Use AppendNearbySystems(IList<StarSystemView>) instead")]
        public IEnumerable<StarSystemView> NearbySystems { get { ConfirmState(); return StarSystem.Get<StarProximity>().NearbySystemList.Select(s => GetView<StarSystemView>(s)); } }
        [System.Obsolete("Use AppendNearbyFactions(IList<FactionView>) instead")]
        public IEnumerable<FactionView> NearbyFactions { get { ConfirmState(); return StarSystem.Get<StarProximity>().NearbyFactionList.Select(f => GetView<FactionView>(f)); } }
        /// <summary>
        /// The || short-circuits: the acting ruler's visibility is checked only when the legal
        /// ruler is not visible.
        /// </summary>
        public bool IsEitherRulerVisible { get { ConfirmState(); return Game.Domains.Get<VisibilityDom>().IsVisible(StarSystem.GetLegalRuler()) || Game.Domains.Get<VisibilityDom>().IsVisible(StarSystem.GetActingRuler()); } }
        public bool HasPoliticalMarriageOpportunity { get { ConfirmState(); return Game.Domains.Get<PoliticsDom>().IsCloseKinOfLegalHeadUnmarriedAndVisible(StarSystem.RulingHouse); } }
        public IEnumerable<ITextElement> States { get { ConfirmState(); return Game.Domains.Get<StateDom>().GetStates(StarSystem).Cast<ITextElement>(); } }
        public float EffectiveTaxRate { get { ConfirmState(); return Game.Domains.Get<EconomyDom>().GetEffectiveTaxRate(StarSystem); } }
        public FleetStrength ProductionRatio { get { ConfirmState(); return StarSystem.Get<StarMilitary>().ProductionRatio; } }
        /// <summary>
        /// The loot wealth gain goes in as the second Cost argument, with 0 as the first.
        /// </summary>
        public CostView Loot { get { ConfirmState(); return new CostView(Game, new Cost(0, StarSystem.Get<StarEconomy>().GetLootWealthGain())); } }

        #endregion

        #region Overrides

        /// <summary>
        /// Passes true, so ToString always asks for the name with visibility forced, while GetName
        /// defaults to false.
        /// </summary>
        public override string ToString() { return GetName(true); }
        public override string GetName(bool forceVisibility = false) { return StarSystem.GetName(forceVisibility); }

        #endregion

        #region Methods

        /// <summary>
        /// Delegates to the model's step distance; no ConfirmState call, and a null otherSystem
        /// throws at the property access.
        /// </summary>
        public int GetDistanceTo(StarSystemView otherSystem)
        {
            return StarSystem.GetStepDistance(otherSystem.StarSystem);
        }

        /// <summary>
        /// Appends after whatever the given list already holds and never clears it; only when the
        /// argument is null does it take a new PooledList, passing the resident count. Nothing here
        /// calls ConfirmState.
        /// </summary>
        public IList<HouseView> AppendResidentHouses(IList<HouseView> residentHouseList = null)
        {
            var theirResidents = StarSystem.ResidentHouseList;

            if (residentHouseList == null)
                residentHouseList = PooledList<HouseView>.Get(theirResidents.Count);

            for (int i = 0; i < theirResidents.Count; i++)
                residentHouseList.Add(GetView<HouseView>(theirResidents[i]));

            return residentHouseList;
        }

        /// <summary>
        /// Same pattern as AppendResidentHouses, but the new pooled list is requested with a fixed
        /// 314 rather than the actual nearby count.
        /// </summary>
        public IList<StarSystemView> AppendNearbySystems(IList<StarSystemView> nearbySystemList = null)
        {
            if (nearbySystemList == null)
                nearbySystemList = PooledList<StarSystemView>.Get(314);

            var theirNearby = StarSystem.Get<StarProximity>().NearbySystemList;

            for (int i = 0; i < theirNearby.Count; i++)
                nearbySystemList.Add(GetView<StarSystemView>(theirNearby[i]));

            return nearbySystemList;
        }

        /// <summary>
        /// Follows the AppendNearbySystems pattern, reading NearbyFactionList from the
        /// StarProximity component and passing 157 when it creates the list.
        /// </summary>
        public IList<FactionView> AppendNearbyFactions(IList<FactionView> nearbyFactionList = null)
        {
            if (nearbyFactionList == null)
                nearbyFactionList = PooledList<FactionView>.Get(157);

            var theirProximityFactions = StarSystem.Get<StarProximity>().NearbyFactionList;

            for (int i = 0; i < theirProximityFactions.Count; i++)
                nearbyFactionList.Add(GetView<FactionView>(theirProximityFactions[i]));

            return nearbyFactionList;
        }
        /// <summary>
        /// Follows the same pattern for leagues, reading NearbyLeagueList and passing 39 when it
        /// creates the list.
        /// </summary>
        public IList<LeagueView> AppendNearbyLeagues(IList<LeagueView> nearbyLeagueList = null)
        {
            if (nearbyLeagueList == null)
                nearbyLeagueList = PooledList<LeagueView>.Get(39);

            var theirProximityLeagues = StarSystem.Get<StarProximity>().NearbyLeagueList;

            for (int i = 0; i < theirProximityLeagues.Count; i++)
                nearbyLeagueList.Add(GetView<LeagueView>(theirProximityLeagues[i]));

            return nearbyLeagueList;
        }

        public override FactionView GetFactionAtTime(WorldTime atTime)
        {
            ConfirmState();
            return GetView<FactionView>(StarSystem.GetFactionAtTime(atTime));
        }

        /// <summary>
        /// The three PowerProjectionOf overloads differ only in which model they unwrap from the
        /// target view; each runs MilitaryDom.CalculateMilitaryProjection against this system and
        /// bundles its three out values. None of them call ConfirmState.
        /// </summary>
        public PowerProjection PowerProjectionOf(FactionView targetFaction)
        {
            FleetStrength strength, strengthMax;
            LazyText text;
            Game.Domains.Get<MilitaryDom>().CalculateMilitaryProjection(targetFaction.Faction, StarSystem, out strength, out strengthMax, out text);
            return new PowerProjection(strength, strengthMax, text);
        }
        public PowerProjection PowerProjectionOf(HouseView targetHouse)
        {
            FleetStrength strength, strengthMax;
            LazyText text;
            Game.Domains.Get<MilitaryDom>().CalculateMilitaryProjection(targetHouse.House, StarSystem, out strength, out strengthMax, out text);
            return new PowerProjection(strength, strengthMax, text);
        }

        public PowerProjection PowerProjectionOf(LeagueView targetLeague)
        {
            FleetStrength strength, strengthMax;
            LazyText text;
            Game.Domains.Get<MilitaryDom>().CalculateMilitaryProjection(targetLeague.League, StarSystem, out strength, out strengthMax, out text);
            return new PowerProjection(strength, strengthMax, text);
        }
        
        /// <summary>
        /// Immutable result of PowerProjectionOf; the constructor is internal, so outside callers
        /// can read these fields but not build one.
        /// </summary>
        public class PowerProjection
        {
            public readonly FleetStrength Strength;
            public readonly FleetStrength MaxStrength;
            public readonly LazyText Text;
            internal PowerProjection(FleetStrength strength, FleetStrength maxStrength, LazyText text)
            {
                Strength = strength;
                MaxStrength = maxStrength;
                Text = text;
            }
        }

        /// <summary>
        /// The ruler at a past time comes from CoreDom's traversal, while GetHouseAtTime asks the
        /// StarSystem model itself.
        /// </summary>
        public override CharacterView GetCharacterAtTime(WorldTime atTime)
        {
            ConfirmState();
            return GetView<CharacterView>(Game.Domains.Get<CoreDom>().Traversal.GetCurrentRulerAtTime(StarSystem, atTime));
        }

        public override HouseView GetHouseAtTime(WorldTime atTime)
        {
            ConfirmState();
            return GetView<HouseView>(StarSystem.GetRulingHouseAtTime(atTime));
        }

        /// <summary>
        /// A star system is its own system at every time, so atTime is ignored and ConfirmState is
        /// not called.
        /// </summary>
        public override StarSystemView GetStarSystemAtTime(WorldTime atTime)
        {
            return this;
        }

        public override LeagueView GetLeagueAtTime(WorldTime atTime)
        {
            ConfirmState();
            return GetView<LeagueView>(Game.Domains.Get<CoreDom>().Traversal.GetLeagueAtTime(StarSystem, atTime));
        }

        #endregion
    }
}
