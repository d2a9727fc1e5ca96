/*
 * Keeps an abstract per-entity cache of combat matchups in two lists. Each record pairs a star
 * system with one fleet and an opposing fleet. OwnRecList is read by the defence queries and
 * NearbyRecList by the attack queries. Subclasses fill both lists in RegenerateCache, and this
 * class only reads them. IsDirty is set at start and by MarkDirtyLocal; GetDefense, GetAttack, the
 * two best/worst searches and the debug dump call RegenerateCache first when it is set, while
 * GetFleet and AppendDefenses read the lists as they stand. Win chances come from
 * EstimateProbWinCombat on projected strengths and are returned as CombatPrediction objects.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using log4net;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Components
{
    internal abstract class CombatMap : Component, IIntegrityChecker, IDebugGetDataFactory
    {
        #region Internal classes
        
        /// <summary>
        /// Entry of OwnRecList. The queries treat Fleet as the side holding StarSystem and
        /// OpponentFleet as the attacker, which they match by its leading house.
        /// </summary>
        protected class OwnInfRec
        {
            public StarSystem StarSystem;

            public Fleet Fleet;

            public Fleet OpponentFleet;
        }

        /// <summary>
        /// Entry of NearbyRecList. The attack queries treat Fleet as the side that would strike
        /// StarSystem and OpponentFleet as the fleet it would meet there.
        /// </summary>
        protected class NearbyInfRec
        {
            public StarSystem StarSystem;

            public Fleet Fleet;

            public Fleet OpponentFleet;

            /// <summary>
            /// Prints "NULL" for a missing fleet, but StarSystem itself is dereferenced and must be
            /// set.
            /// </summary>
            public override string ToString()
            {
                return "StarSystem: " + StarSystem.ToString() + ", " + 
                    (Fleet == null ? "NULL" : Fleet.ToString()) + ", " + (OpponentFleet == null ? "NULL" : OpponentFleet.ToString());
            }
        }

        /// <summary>
        /// Holds the read-only result of a query. Both fleets may be null: the strength properties
        /// then give FleetStrength.Zero, the house properties give null and FleetHouses gives an
        /// empty sequence.
        /// </summary>
        public class CombatPrediction
        {
            private readonly Fleet Fleet;

            private readonly Fleet OpponentFleet;

            public readonly StarSystem StarSystem;

            public float OpponentPWC { get; private set; }

            /// <summary>
            /// False only for the placeholder results the queries return when no record matches,
            /// since those are built with a null star system.
            /// </summary>
            public bool Valid
            {
                get
                {
                    return StarSystem != null;
                }
            }

            /// <summary>
            /// Derived, not stored: an OpponentPWC of 0.3 gives 0.7. No-match results therefore
            /// read 1 from GetDefense and from both searches (OpponentPWC 0), and 0.5 from
            /// GetAttack.
            /// </summary>
            public float PWC
            {
                get
                {
                    return 1 - OpponentPWC;
                }
            }

            public IEnumerable<House> FleetHouses
            {
                get
                {
                    return Fleet != null ? Fleet.ParticipantHouseList : Enumerable.Empty<House>();
                }
            }

            public House House
            {
                get
                {
                    return Fleet != null ? Fleet.FleetLeadingHouse : null;
                }
            }

            public House OpponentHouse
            {
                get
                {
                    return OpponentFleet != null ? OpponentFleet.FleetLeadingHouse : null;
                }
            }

            public FleetStrength Strength
            {
                get
                {
                    return Fleet != null ? Fleet.ProjectedStrength : FleetStrength.Zero;
                }
            }

            public FleetStrength OpponentStrength
            {
                get
                {
                    return OpponentFleet != null ? OpponentFleet.ProjectedStrength : FleetStrength.Zero;
                }
            }

            internal CombatPrediction(StarSystem starSystem, Fleet fleet, Fleet opponentFleet, float opponentPWC)
            {
                StarSystem = starSystem;
                Fleet = fleet;
                OpponentFleet = opponentFleet;
                OpponentPWC = opponentPWC;
            }
        }

        #endregion

        private static readonly ILog Log = LogManager.GetLogger(typeof(CombatMap));

        /// <summary>
        /// A star system may appear in several records here; GetDefense tells them apart by the
        /// opponent fleet's leading house.
        /// </summary>
        protected readonly List<OwnInfRec> OwnRecList = new List<OwnInfRec>();

        protected readonly List<NearbyInfRec> NearbyRecList = new List<NearbyInfRec>();

        protected CombatDom CombatDom;

        protected CoreDom CoreDom;

        /// <summary>
        /// Nothing in this class clears the flag, so whether later queries skip the rebuild depends
        /// on RegenerateCache resetting it.
        /// </summary>
        protected bool IsDirty;

        /// <summary>
        /// Rebuilds OwnRecList and NearbyRecList. It is called on demand from the queries and from
        /// the debug dump whenever IsDirty is set.
        /// </summary>
        protected abstract void RegenerateCache();

        #region Component implementation

        /// <summary>
        /// Caches both domains. CoreDom is used by AppendDefenses for the master/vassal test.
        /// </summary>
        public override void OnAttach()
        {
            CombatDom = Game.Domains.Get<CombatDom>();
            CoreDom = Game.Domains.Get<CoreDom>();
        }

        /// <summary>
        /// Makes the first query after start build the lists.
        /// </summary>
        public override void OnStart()
        {
            IsDirty = true;
        }

        #endregion

        #region Integrity check

        /// <summary>
        /// Checks nothing while dirty, because the lists will be rebuilt before use. Otherwise it
        /// reports one failure per disabled participant house in either fleet of every record, so a
        /// disabled house that appears in several records is reported several times.
        /// </summary>
        public virtual void IntegrityCheck(IntegrityReport report)
        {
            if (!IsDirty)
            {
                foreach (OwnInfRec record in OwnRecList)
                {
                    foreach (House house in record.Fleet.ParticipantHouseList.Where(h => !h.IsEnabled))
                    {
                        report.AddFailure("Combat Map for " + Entity + " has become invalid because an influence record tracks a fleet containing a house " + house + " that is disabled");
                    }

                    foreach (House house in record.OpponentFleet.ParticipantHouseList.Where(h => !h.IsEnabled))
                    {
                        report.AddFailure("Combat Map for " + Entity + " has become invalid because an influence record tracks a fleet containing a house " + house + " that is disabled");
                    }
                }
                foreach (NearbyInfRec record in NearbyRecList)
                {
                    foreach (House house in record.Fleet.ParticipantHouseList.Where(h => !h.IsEnabled))
                    {
                        report.AddFailure("Combat Map for " + Entity + " has become invalid because an influence record tracks a fleet containing a house " + house + " that is disabled");
                    }

                    foreach (House house in record.OpponentFleet.ParticipantHouseList.Where(h => !h.IsEnabled))
                    {
                        report.AddFailure("Combat Map for " + Entity + " has become invalid because an influence record tracks a fleet containing a house " + house + " that is disabled");
                    }
                }
            }
        }

        #endregion

        #region IDebugDataFactory implementation

        IEnumerable<DebugGetData> IDebugGetDataFactory.GetDebugGetDatas()
        {
            // Registers one debug entry whose lambda builds the text through DumpCombatMap, which
            // may itself trigger a regeneration.
            yield return new DebugGetData("Military: Show combat map", DebugVisibility.Internal, () => LazyText.Get(DumpCombatMap()));
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Searches OwnRecList before NearbyRecList and returns the Fleet of the first record for
        /// the system, or null. Does not test IsDirty, so it sees the lists as last built.
        /// </summary>
        public Fleet GetFleet(StarSystem starSystem)
        {
            for (int i = 0; i < OwnRecList.Count; i++)
            {
                if (OwnRecList[i].StarSystem == starSystem)
                {
                    return OwnRecList[i].Fleet;
                }
            }

            for (int i = 0; i < NearbyRecList.Count; i++)
            {
                if (NearbyRecList[i].StarSystem == starSystem)
                {
                    return NearbyRecList[i].Fleet;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the opposing fleet of the first record, own records first, whose system matches
        /// and whose opponent is led by the faction's leading house. Returns null if no record
        /// matches, and like the other overload it does not regenerate.
        /// </summary>
        public Fleet GetFleet(Faction faction, StarSystem starSystem)
        {          
            House leadingHouse = faction.GetLeadingHouse(); 

            for (int i = 0; i < OwnRecList.Count; i++)
            {
                if (OwnRecList[i].StarSystem == starSystem && OwnRecList[i].OpponentFleet.FleetLeadingHouse == leadingHouse)
                {
                    return OwnRecList[i].OpponentFleet;
                }
            }

            for (int i = 0; i < NearbyRecList.Count; i++)
            {
                if (NearbyRecList[i].StarSystem == starSystem && NearbyRecList[i].OpponentFleet.FleetLeadingHouse == leadingHouse)
                {
                    return NearbyRecList[i].OpponentFleet;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the first own record for the system whose opponent is led by the attacker's leading
        /// house. With no match the result is invalid with OpponentPWC 0, so its PWC reads 1.
        /// </summary>
        public CombatPrediction GetDefense(Faction attackingFaction, StarSystem starSystem)
        {
            if (IsDirty)
            {
                RegenerateCache();
            }

            House attackingHouse = attackingFaction.GetLeadingHouse();

            var record = 
                OwnRecList
                    .FirstOrDefault(r => r.StarSystem == starSystem && r.OpponentFleet.FleetLeadingHouse == attackingHouse);

            if (record == null)
            {
                return new CombatPrediction(null, null, null, 0);   
            }

            // Argument order matters: the first strength is the side whose win chance is returned,
            // here the attacker.
            float opponentPWC = CombatResolution.CombatPrediction.EstimateProbWinCombat(record.OpponentFleet.ProjectedStrength, record.Fleet.ProjectedStrength);

            return new CombatPrediction(starSystem, record.Fleet, record.OpponentFleet, opponentPWC);
        }

        /// <summary>
        /// Appends one prediction per own record on the system and returns the same list. When no
        /// list is passed, the list comes from PooledList. Reads OwnRecList without testing
        /// IsDirty.
        /// </summary>
        public IList<CombatPrediction> AppendDefenses(StarSystem starSystem, House exceptFromVassalsOf = null, IList<CombatPrediction> defenseList = null)
        {
            if (defenseList == null)
            {
                defenseList = PooledList<CombatPrediction>.Get();
            }

            for (int i = 0; i < OwnRecList.Count; i++)
            {
                if (OwnRecList[i].StarSystem == starSystem)
                {
                     // With a house given, attackers that house is a direct or indirect
                     // master of are left out.
                     if (exceptFromVassalsOf == null || !CoreDom.Traversal.IsDirectOrIndirectMaster(exceptFromVassalsOf, OwnRecList[i].OpponentFleet.FleetLeadingHouse)) 
                    {
                        // Same order as in GetDefense: this is the attacker's chance of winning.
                        float opponentPWC = CombatResolution.CombatPrediction.EstimateProbWinCombat(OwnRecList[i].OpponentFleet.ProjectedStrength, OwnRecList[i].Fleet.ProjectedStrength);

                        defenseList.Add(new CombatPrediction(starSystem, OwnRecList[i].Fleet, OwnRecList[i].OpponentFleet, opponentPWC));
                    }
                } 
            }

            return defenseList;
        }

        /// <summary>
        /// Uses the first nearby record for the system. With none, the invalid result carries
        /// OpponentPWC 0.5, so its PWC reads 0.5 rather than the 1 of the other no-match cases.
        /// </summary>
        public CombatPrediction GetAttack(StarSystem starSystem)
        {
            if (IsDirty)
            {
                RegenerateCache();
            }

            var record = NearbyRecList.FirstOrDefault(r => r.StarSystem == starSystem);

            if (record == null)
            {
                return new CombatPrediction(null, null, null, 0.5f);
            }

            // The opponent's strength comes first, so this is the chance that the defender beats
            // this attack.
            float opponentPWC = CombatResolution.CombatPrediction.EstimateProbWinCombat(record.OpponentFleet.ProjectedStrength, record.Fleet.ProjectedStrength);

            // The hostile houses combat map will register any undetected and attacking fleets in the target heavens, so there 
            // is no need to examine heavens of systems owned by me as these fleets will be picked up anyway.

            return new CombatPrediction(starSystem, record.Fleet, record.OpponentFleet, opponentPWC);
        }

        /// <summary>
        /// Scans nearby records. A target faction limits the scan to its systems or, for a master
        /// faction, to systems of any faction in its league. Keeps the record with the highest win
        /// chance for this side; strict &gt; from 0 keeps the first of equal records and never
        /// picks a zero chance. Stores OpponentPWC as 1 - bestPWC so the result's PWC equals the
        /// best chance: 0.8 gives OpponentPWC 0.2.
        /// </summary>
        public CombatPrediction GetMostFavourableAttackOn(Faction targetFaction = null)
        {
            if (IsDirty)
            {
                RegenerateCache();
            }

            bool targetingMasterFaction = targetFaction.IsMasterFaction();
            NearbyInfRec bestRecord = null;
            Fleet opponentFleet = null;
            float bestPWC = 0;

            foreach (var record in NearbyRecList)
            {
                if (targetFaction == null || record.StarSystem.Faction == targetFaction ||
                    (targetingMasterFaction && targetFaction.League == record.StarSystem.Faction.League))
                {
                    // Here the own fleet comes first, so this is this side's chance, unlike in the
                    // defence queries.
                    float myPWC = CombatResolution.CombatPrediction.EstimateProbWinCombat(record.Fleet.ProjectedStrength, record.OpponentFleet.ProjectedStrength);

                    if (myPWC > bestPWC)
                    {
                        bestRecord = record;
                        opponentFleet = record.OpponentFleet;
                        bestPWC = myPWC;
                    }
                }
            }

            if (bestRecord == null)
            {
                return new CombatPrediction(null, null, null, 0);
            }

            return new CombatPrediction(bestRecord.StarSystem, bestRecord.Fleet, opponentFleet, 1 - bestPWC);
        }
        
        /// <summary>
        /// Among own records that pass every given filter (system, owning faction, opponent led by
        /// targetFaction or, for a master faction, by its league), picks the one the opponent is
        /// most likely to win. A null filter matches all records. Strict &gt; from 0 keeps the
        /// first of equal records and skips zero chances; if nothing is picked, the result is
        /// invalid.
        /// </summary>
        public CombatPrediction GetLeastFavourableAttackFrom(Faction targetFaction = null, Faction ownFaction = null, StarSystem ownSystem = null)
        {
            if (IsDirty)
            {
                RegenerateCache();
            }           

            bool targetingMasterFaction = targetFaction.IsMasterFaction();
            OwnInfRec bestRecord = null;
            float bestOpponentPWC = 0;
            
            foreach (var record in OwnRecList)
            {
                if (ownSystem == null || record.StarSystem == ownSystem)
                {
                    if (ownFaction == null || record.StarSystem.Faction == ownFaction)
                    {
                        if (targetFaction == null || record.OpponentFleet.FleetLeadingEntity == targetFaction || (targetingMasterFaction && 
                            record.OpponentFleet.FleetLeadingEntity == targetFaction.League))
                        {
                            float opponentPWC = CombatResolution.CombatPrediction.EstimateProbWinCombat(record.OpponentFleet.ProjectedStrength, record.Fleet.ProjectedStrength);
                            
                            if (opponentPWC > bestOpponentPWC)
                            {
                                bestRecord = record;
                                bestOpponentPWC = opponentPWC;
                            }                       
                        }
                    }
                }
            }

            if (bestRecord == null)
            {
                return new CombatPrediction(null, null, null, 0);
            }

            return new CombatPrediction(bestRecord.StarSystem, bestRecord.Fleet, bestRecord.OpponentFleet, bestOpponentPWC);
        }

        /// <summary>
        /// Only sets the flag; the rebuild waits for the next query that tests it.
        /// </summary>
        public virtual void MarkDirtyLocal()
        {
            IsDirty = true;
        }

        #endregion

        #region Debug helpers

        /// <summary>
        /// Rebuilds first if dirty. Then writes one block per record in each list, giving current
        /// and maximum projected strength for both fleets and labelling the opponent by its leading
        /// entity.
        /// </summary>
        private string DumpCombatMap()
        {
            if (IsDirty)
            {
                RegenerateCache();
            }

            var stringBuilder = new StringBuilder();
            stringBuilder.Append("Combat Map for " + Entity.ToString());
            stringBuilder.Append(System.Environment.NewLine + System.Environment.NewLine + "OwnRecList:");

            foreach (OwnInfRec record in OwnRecList)
            {
                stringBuilder.Append(System.Environment.NewLine + "  - Record for " + record.StarSystem.ToString());
                stringBuilder.Append(System.Environment.NewLine + "      - Fleet Strength: " + record.Fleet.ProjectedStrength.ToString() + "/" + record.Fleet.MaxProjectedStrength.ToString());
                stringBuilder.Append(System.Environment.NewLine + "      - " + record.OpponentFleet.FleetLeadingEntity.ToString() + " Fleet Strength: " + record.OpponentFleet.ProjectedStrength.ToString() + "/" + record.OpponentFleet.MaxProjectedStrength.ToString());
            }

            stringBuilder.Append(System.Environment.NewLine + System.Environment.NewLine + "NearbyRecList:");

            foreach (NearbyInfRec record in NearbyRecList)
            {
                stringBuilder.Append(System.Environment.NewLine + "  - Record for " + record.StarSystem.ToString());

                stringBuilder.Append(System.Environment.NewLine + "      - Fleet Strength: " + record.Fleet.ProjectedStrength.ToString() + "/" + record.Fleet.MaxProjectedStrength.ToString());
                stringBuilder.Append(System.Environment.NewLine + "      - " + record.OpponentFleet.FleetLeadingEntity.ToString() + " Fleet Strength: " + record.OpponentFleet.ProjectedStrength.ToString() + "/" + record.OpponentFleet.MaxProjectedStrength.ToString());
            }

            return stringBuilder.ToString();
        }

        #endregion
    }
}
