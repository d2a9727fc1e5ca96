/*
 * Scores how safe a character's home star system is from neighbouring factions, and turns the
 * change between the real world state and the masked view of it into a utility. GetValue computes
 * safety twice: once from the entities directly and once through CoreDom.MaskedTraversal and the
 * masked domain queries. It returns the difference scaled by Multiplier, which AddTo sets before
 * adding this instance to a factor list. Each safety pass collects potential attacker factions
 * from the system's StarProximity data and weights each one by war status, master or subject ties,
 * and relations between heads. It then adds up one mapped win-chance term per attacker, where the
 * faction's league master may carry the defence when that gives the higher term.
 * GetPrototypicalUtility reports the unmasked safety alone.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Negotiation
{
    using System;
    using Data.Entities;
    using log4net;
    using Telmetra.StarDynasties.Engine.Memory.Collections;
    using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;
    using Telmetra.StarDynasties.Engine.Simulation.Core;
    using Telmetra.StarDynasties.Engine.Simulation.Military;
    using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
    using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
    using System.Collections.Generic;
    using Text;
    using Utility;
    using Simulation.Combat.CombatResolution;

    /// <summary>
    /// Safetyofhomesystemutilityfactor.
    /// </summary>
    internal class SafetyOfHomeSystemUtilityFactor : UtilityFactor
    {
        /// <summary>
        /// Homesystempwcmapfrom.
        /// </summary>
        public static readonly float[] HomeSystemPWCMapFrom = PrototypicalUtility.HomeSystemPWCMapFrom;

        /// <summary>
        /// Homesystempwcmapto.
        /// </summary>
        public static readonly float[] HomeSystemPWCMapTo = PrototypicalUtility.HomeSystemPWCMapTo;

        /// <summary>
        /// Attackerismasterorsubjectmultiplier.
        /// </summary>
        private const float AttackerIsMasterOrSubjectPWCMultiplier = .5f;

        /// <summary>
        /// Attackeratpeacepwcmultiplier.
        /// </summary>
        private const float AttackerAtPeacePWCMultiplier = .5f;

        /// <summary>
        /// Log.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(SafetyOfHomeSystemUtilityFactor));

        /// <summary>
        /// Isdetailedloggingenabled.
        /// </summary>
        private static readonly bool IsDetailedLoggingEnabled = false;

        /// <summary>
        /// Coredom.
        /// </summary>
        private readonly CoreDom CoreDom;

        /// <summary>
        /// Militarydom.
        /// </summary>
        private readonly MilitaryDom MilitaryDom;

        /// <summary>
        /// Wardom.
        /// </summary>
        private readonly WarDom WarDom;

        /// <summary>
        /// Relationshipsdom.
        /// </summary>
        private readonly RelationshipsDom RelationshipsDom;
        /// <summary>
        /// Kinshipdom.
        /// </summary>
        private readonly KinshipDom KinshipDom;

        /// <summary>
        /// Multiplier.
        /// </summary>
        private float Multiplier;

        /// <summary>
        /// Initializes a new instance of the <see cref="SafetyOfHomeSystemUtilityFactor"/> class.
        /// </summary>
        /// <param name="game">The game.</param>
        public SafetyOfHomeSystemUtilityFactor(Game game)
            : base(game, null)
        {
            // Each domain is looked up once here and kept for the life of the instance; GetValue
            // and both safety passes use them on every call.
            this.CoreDom = this.Game.Domains.Get<CoreDom>();
            this.MilitaryDom = this.Game.Domains.Get<MilitaryDom>();
            this.WarDom = this.Game.Domains.Get<WarDom>();
            this.RelationshipsDom = this.Game.Domains.Get<RelationshipsDom>();
            this.KinshipDom = this.Game.Domains.Get<KinshipDom>();
        }

        /// <summary>
        /// Appends the name.
        /// </summary>
        /// <param name="character">The character.</param>
        /// <param name="text">The text.</param>
        /// <param name="context">The context.</param>
        public override void AppendName(Character character, LazyText text, TextContext context)
        {
            // The base constructor receives a null name, so the label comes from this override and
            // names the character's home system as found by CharacterExtensions, not the masked
            // one.
            text.Append("Home System (", CharacterExtensions.GetHomeSystem(character), ") Safety");
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="character">The character.</param>
        /// <returns>The result of the operation.</returns>
        public override float GetValue(Character character)
        {
            // The baseline is the unmasked safety of the character's current home system. The
            // comparison value below goes through the masked traversal, so even the home system
            // itself may differ between the two.
            var realHomeSystem = CharacterExtensions.GetHomeSystem(character);
            float realHomeSystemSafety = this.GetHomeSystemSafety(realHomeSystem);

            StarSystem homeSystemMasked = this.CoreDom.MaskedTraversal.GetHomeSystem(character);
            float newHomeSystemSafetyMasked = this.GetHomeSystemSafetyMasked(homeSystemMasked);

            // Positive when the masked state is safer than the real one. Example: real 1.2, masked
            // 0.9 and Multiplier 0.5 give (0.9 - 1.2) × 0.5 = -0.15.
            float utility = (newHomeSystemSafetyMasked - realHomeSystemSafety) * this.Multiplier;
            return utility;
        }

        /// <summary>
        /// Adds to.
        /// </summary>
        /// <param name="factorList">The factor list.</param>
        /// <param name="multiplier">The multiplier.</param>
        public void AddTo(IList<IUtilityFactor> factorList, float multiplier = 1)
        {
            // Multiplier lives on the instance, not in the list, so adding this same instance
            // again with another multiplier changes the value every earlier entry of it will use.
            this.Multiplier = multiplier;
            factorList.Add(this);
        }

        /// <summary>
        /// Gets the prototypical utility.
        /// </summary>
        /// <param name="character">The character.</param>
        /// <returns>The result of the operation.</returns>
        public float GetPrototypicalUtility(Character character)
        {
            // The prototypical utility is the unmasked safety score on its own, with no multiplier
            // and no masked comparison.
            StarSystem starSystem = CharacterExtensions.GetHomeSystem(character);

            return this.GetHomeSystemSafety(starSystem);
        }

        /// <summary>
        /// Gets the home system safety masked.
        /// </summary>
        /// <param name="homeSystem">The home system.</param>
        /// <returns>The result of the operation.</returns>
        public float GetHomeSystemSafetyMasked(StarSystem homeSystem)
        {
            // This is the same computation as GetHomeSystemSafety, except that every ruler,
            // faction, league, head, war and kinship lookup goes through the masked traversal or
            // masked queries. The two methods must be changed together.
            float totalProbWinDefenseHeuristic = 0;
            var currentRuler = this.CoreDom.MaskedTraversal.GetCurrentRuler(homeSystem);
            var faction = this.CoreDom.MaskedTraversal.GetFaction(homeSystem);
            var leadingHouse = this.CoreDom.MaskedTraversal.GetLeadingHouse(faction);
            var currentHead = this.CoreDom.MaskedTraversal.GetCurrentHead(leadingHouse);

            // Weight for the faction head's strength actually defending the system. It is 1 when
            // the head rules it; otherwise approval plus kinship is capped at 1 and mapped as (1 +
            // x) / 2. Example: approval 0.2 and kinship 0.1 give (1 + 0.3) / 2 = 0.65.
            float probIsRulerPWCFactor = currentRuler == currentHead ?
                                            1 :
                                                (1 + Math.Min(1, this.RelationshipsDom.GetApprovalTowards(currentHead, currentRuler) + this.KinshipDom.CalculateKinshipFactorMasked(currentHead, currentRuler, false))) / 2; // Remember that Master relations work on a scale modified by -.4. At home in local system, owner assumes win if pWC = .75

            // Walks from league to master faction to leading house to head. Any missing link
            // leaves every later one null, and a null masterHouse or masterHead switches the
            // master terms off below.
            League masterLeague = this.CoreDom.MaskedTraversal.GetLeague(faction);
            Faction masterFaction = masterLeague == null ? null : this.CoreDom.MaskedTraversal.GetMasterFaction(masterLeague);
            House masterHouse = masterFaction == null ? null : this.CoreDom.MaskedTraversal.GetLeadingHouse(masterFaction);
            Character masterHead = masterHouse == null ? null : this.CoreDom.MaskedTraversal.GetCurrentHead(masterHouse);

            // The master weight uses the master head's view of the faction head, not of the ruler.
            // It is 1 when there is no master head or when the master head rules the system.
            float masterProbIsRulerPWCFactor = masterHead == null || masterHead == currentRuler ?
                                                                1 :
                                                                 (1 + Math.Min(1, this.RelationshipsDom.GetApprovalTowards(masterHead, currentHead) + this.KinshipDom.CalculateKinshipFactorMasked(masterHead, currentHead, false))) / 2; // Remember that Master relations work on a scale modified by -.4. At home in local system, owner assumes win if pWC = .75

            // The master path carries both discounts, ruler-to-head and head-to-master. Example:
            // 0.65 × 0.8 = 0.52.
            masterProbIsRulerPWCFactor *= probIsRulerPWCFactor;
            // The pooled list is disposed when the using block ends, so no reference to it may be
            // kept beyond this block.
            using (PooledList<Faction> attackerFactions = this.GetPotentialAttackersMasked(homeSystem))
            {
                for (int i = 0; i < attackerFactions.Count; i++)
                {
                    // Despite its name, this holds the attacking faction's leading house, and it
                    // is passed below as the attacking side.
                    var leadingHouseDefender = this.CoreDom.MaskedTraversal.GetLeadingHouse(attackerFactions[i]);
                    var attackerHead = this.CoreDom.MaskedTraversal.GetCurrentHead(leadingHouseDefender);
                    bool atWar = this.WarDom.AreAtWarMasked(faction, attackerFactions[i]);
                    bool isEitherMaster = this.CoreDom.MaskedTraversal.IsEitherMasterOfOther(leadingHouse, leadingHouseDefender);
                    // The attacker weight is 1 at war and halves at peace. It halves again when
                    // either house is master of the other, so a peaceful vassal neighbour weighs
                    // 0.25 before relations are applied.
                    float probWinDefenderPWCFactor = atWar ? 1 : AttackerAtPeacePWCMultiplier;
                    probWinDefenderPWCFactor *= isEitherMaster ? AttackerIsMasterOrSubjectPWCMultiplier : 1;
                    // Relations scale the weight by 1 - (1 + approval + kinship) × 0.33. Example:
                    // a sum of 0 keeps 0.67 of the weight, and a sum of 0.5 keeps 0.505.
                    probWinDefenderPWCFactor *= 1 - (1 + (this.RelationshipsDom.GetApprovalTowards(attackerHead, currentHead) + this.KinshipDom.CalculateKinshipFactorMasked(currentHead, attackerHead, false))) * .33f; // Remember that Master relations work on a scale modified by -.4. Hostile relations contribute [0.000,0.357]
                    // When a master exists, the attacker's relations with the master head discount
                    // the weight a second time.
                    if (masterHead != null)
                    {
                        probWinDefenderPWCFactor *= 1 - (1 + (this.RelationshipsDom.GetApprovalTowards(attackerHead, masterHead) + this.KinshipDom.CalculateKinshipFactorMasked(masterHead, attackerHead, false))) * .33f; // Remember that Master relations work on a scale modified by -.4. Hostile relations contribute [0.000,0.357]
                    }

                    // This is the win estimate for the faction's own leading house defending the
                    // home system against this attacker.
                    float probWinDefenseHeuristic = this.GetProbWinDefenseHeuristicMasked(homeSystem, leadingHouse, leadingHouseDefender, atWar);

                    // The win estimate is first scaled by the ruler weight and then mapped, with
                    // clamping, through the HomeSystemPWCMapFrom/To tables. Only after that is it
                    // multiplied by the attacker weight, so the attacker weight scales the mapped
                    // value, not the input.
                    float utility = ExtraMath.LinearMapClamp(probWinDefenseHeuristic * probIsRulerPWCFactor, HomeSystemPWCMapFrom, HomeSystemPWCMapTo) * probWinDefenderPWCFactor;

                    // IsDetailedLoggingEnabled is a static readonly false, so none of these
                    // strings is built unless that field is changed.
                    if (IsDetailedLoggingEnabled && Log.IsDebugEnabled)
                    {
                        Log.Debug("Home Safety (MASKED) for " + homeSystem + " being defended by " + faction + ", attacked by " + attackerFactions[i] + ": " + utility + " (pwc = " + probWinDefenseHeuristic + ", pDef = " + probIsRulerPWCFactor + ", pAtt = " + probWinDefenderPWCFactor + ", atWar = " + atWar + ", isEitherMaster = " + isEitherMaster + ")");
                    }

                    // float.MinValue marks that no master defence applies, so the Math.Max below
                    // falls back to the faction's own term.
                    float utilityMaster = float.MinValue;
                    // The master defends only if it exists, is a different house from the
                    // faction's own leader, and the attacker is outside the master's league.
                    if (masterHouse != null && masterHouse != leadingHouse && this.CoreDom.MaskedTraversal.GetLeague(attackerFactions[i]) != masterLeague)
                    {
                        float probWinDefenseHeuristicMaster = this.GetProbWinDefenseHeuristicMasked(homeSystem, masterHouse, leadingHouseDefender, atWar);
                        utilityMaster = ExtraMath.LinearMapClamp(probWinDefenseHeuristicMaster * masterProbIsRulerPWCFactor, HomeSystemPWCMapFrom, HomeSystemPWCMapTo) * probWinDefenderPWCFactor;

                        if (IsDetailedLoggingEnabled && Log.IsDebugEnabled)
                        {
                            Log.Debug("Home Safety (MASKED) for " + homeSystem + " being defended by " + masterFaction + ", attacked by " + attackerFactions[i] + ": " + utilityMaster + " (pwc = " + probWinDefenseHeuristicMaster + ", pDef = " + masterProbIsRulerPWCFactor + ", pAtt = " + probWinDefenderPWCFactor + ", atWar = " + atWar + ", isEitherMaster = " + isEitherMaster + ")");
                        }
                    }

                    // For each attacker, only the better of the two defences counts.
                    float finalUtility = Math.Max(utility, utilityMaster);

                    if (IsDetailedLoggingEnabled && Log.IsDebugEnabled)
                    {
                        Log.Debug("Home Safety (MASKED) for " + homeSystem + " attacked by " + attackerFactions[i] + ": " + finalUtility);
                    }
                    // The loop adds up the per-attacker terms; when there are no potential
                    // attackers it never runs, and safety stays 0.
                    totalProbWinDefenseHeuristic += finalUtility;
                }
            }

            if (IsDetailedLoggingEnabled && Log.IsDebugEnabled)
            {
                Log.Debug("Home Safety (MASKED) for " + homeSystem + ": " + totalProbWinDefenseHeuristic);
            }

            return totalProbWinDefenseHeuristic;
        }

        /// <summary>
        /// Gets the home system safety.
        /// </summary>
        /// <param name="homeSystem">The home system.</param>
        /// <returns>The result of the operation.</returns>
        public float GetHomeSystemSafety(StarSystem homeSystem)
        {
            // Unmasked counterpart of GetHomeSystemSafetyMasked: ruler, faction, league and heads
            // are read straight from the entities, and war and kinship use the unmasked queries.
            float totalProbWinDefenseHeuristic = 0;
            var currentRuler = homeSystem.GetCurrentRuler();
            var faction = homeSystem.Faction;
            var leadingHouse = faction.GetLeadingHouse();
            var currentHead = leadingHouse.GetCurrentHead();

            float probIsRulerPWCFactor = currentRuler == currentHead ? 
                                            1 : 
                                                (1 + Math.Min(1, this.RelationshipsDom.GetApprovalTowards(currentHead, currentRuler) + this.KinshipDom.CalculateKinshipFactor(currentHead, currentRuler, false))) / 2; // Remember that Master relations work on a scale modified by -.4. At home in local system, owner assumes win if pWC = .75

            // A faction with no league leaves masterFaction, masterHouse and masterHead all null,
            // which turns the master path off.
            League masterLeague = faction.League;
            Faction masterFaction = masterLeague == null ? null : masterLeague.MasterFaction;
            House masterHouse = masterFaction == null ? null : masterFaction.GetLeadingHouse();
            Character masterHead = masterHouse == null ? null : masterHouse.GetCurrentHead();

            float masterProbIsRulerPWCFactor = masterHead == null || masterHead == currentRuler ? 
                                                                1 : 
                                                                 (1 + Math.Min(1, this.RelationshipsDom.GetApprovalTowards(masterHead, currentHead) + this.KinshipDom.CalculateKinshipFactor(masterHead, currentHead, false))) / 2; // Remember that Master relations work on a scale modified by -.4. At home in local system, owner assumes win if pWC = .75

            // Same combination as in the masked pass: the master path carries both the ruler and
            // the master discounts.
            masterProbIsRulerPWCFactor *= probIsRulerPWCFactor;
            using (PooledList<Faction> attackerFactions = this.GetPotentialAttackers(homeSystem))
            {
                for (int i = 0; i < attackerFactions.Count; i++)
                {
                    var leadingHouseDefender = attackerFactions[i].GetLeadingHouse();
                    var attackerHead = leadingHouseDefender.GetCurrentHead();
                    // War status and the master check use the unmasked WarDom call and
                    // CoreDom.Traversal, where the masked pass uses their masked forms.
                    bool atWar = this.WarDom.AreAtWar(faction, attackerFactions[i]);
                    bool isEitherMaster = this.CoreDom.Traversal.IsEitherMasterOfOther(leadingHouse, leadingHouseDefender);
                    float probWinDefenderPWCFactor = atWar ? 1 : AttackerAtPeacePWCMultiplier;
                    probWinDefenderPWCFactor *= isEitherMaster ? AttackerIsMasterOrSubjectPWCMultiplier : 1;
                    probWinDefenderPWCFactor *= 1 - (1 + (this.RelationshipsDom.GetApprovalTowards(attackerHead, currentHead) + this.KinshipDom.CalculateKinshipFactor(currentHead, attackerHead, false))) * .33f; // Remember that Master relations work on a scale modified by -.4. Hostile relations contribute [0.000,0.357]
                    if (masterHead != null)
                    {
                        probWinDefenderPWCFactor *= 
                            1 - (1 + (this.RelationshipsDom.GetApprovalTowards(attackerHead, masterHead) + this.KinshipDom.CalculateKinshipFactor(masterHead, 
                                    attackerHead, false))) * .33f; // Remember that Master relations work on a scale modified by -.4. Hostile relations contribute [0.000,0.357]
                    }

                    float probWinDefenseHeuristic = this.GetProbWinDefenseHeuristic(homeSystem, leadingHouse, leadingHouseDefender, atWar);

                    float utility = ExtraMath.LinearMapClamp(probWinDefenseHeuristic * probIsRulerPWCFactor, HomeSystemPWCMapFrom, HomeSystemPWCMapTo) * probWinDefenderPWCFactor;

                    if (IsDetailedLoggingEnabled && Log.IsDebugEnabled)
                    {
                        Log.Debug("Home Safety for " + homeSystem + " being defended by " + faction + ", attacked by " + attackerFactions[i] + ": " + utility + " (pwc = " + probWinDefenseHeuristic + ", pDef = " + probIsRulerPWCFactor + ", pAtt = " + probWinDefenderPWCFactor + ", atWar = " + atWar + ", isEitherMaster = " + isEitherMaster + ")");
                    }

                    float utilityMaster = float.MinValue;
                    // A fellow member of the defender's league gets no master defence term,
                    // because the attacker's league must differ from masterLeague.
                    if (masterHouse != null && masterHouse != leadingHouse && attackerFactions[i].League != masterLeague)
                    {
                        float probWinDefenseHeuristicMaster = this.GetProbWinDefenseHeuristic(homeSystem, masterHouse, leadingHouseDefender, atWar);
                        utilityMaster = ExtraMath.LinearMapClamp(probWinDefenseHeuristicMaster * masterProbIsRulerPWCFactor, HomeSystemPWCMapFrom, HomeSystemPWCMapTo) * probWinDefenderPWCFactor;

                        if (IsDetailedLoggingEnabled && Log.IsDebugEnabled)
                        {
                            Log.Debug("Home Safety for " + homeSystem + " being defended by " + masterFaction + ", attacked by " + attackerFactions[i] + ": " + utilityMaster + " (pwc = " + probWinDefenseHeuristicMaster + ", pDef = " + masterProbIsRulerPWCFactor + ", pAtt = " + probWinDefenderPWCFactor + ", atWar = " + atWar + ", isEitherMaster = " + isEitherMaster + ")");
                        }
                    }

                    float finalUtility = Math.Max(utility, utilityMaster);

                    if (IsDetailedLoggingEnabled && Log.IsDebugEnabled)
                    {
                        Log.Debug("Home Safety for " + homeSystem + " attacked by " + attackerFactions[i] + ": " + finalUtility);
                    }
                    // Per-attacker terms are summed, so the result is a total over neighbours
                    // rather than a single probability.
                    totalProbWinDefenseHeuristic += finalUtility;
                }
            }

            if (IsDetailedLoggingEnabled && Log.IsDebugEnabled)
            {
                Log.Debug("Home Safety for " + homeSystem + ": " + totalProbWinDefenseHeuristic);
            }

            return totalProbWinDefenseHeuristic;
        }

        /// <summary>
        /// Appends the potential attackers masked.
        /// </summary>
        /// <param name="starSystem">The star system.</param>
        /// <param name="attackerList">The attacker list.</param>
        /// <returns>The result of the operation.</returns>
        private IList<Faction> AppendPotentialAttackersMasked(StarSystem starSystem, IList<Faction> attackerList)
        {
            // Masked attacker list: neighbours come from StarProximity.MaskedNearbyFactionList,
            // and the owning faction and each neighbour's league master are resolved through the
            // masked traversal.
            var faction = this.CoreDom.MaskedTraversal.GetFaction(starSystem);

            var nearbyFactionList = starSystem.Get<Engine.ProximitySys.StarProximity>().MaskedNearbyFactionList;

            for (int i = 0; i < nearbyFactionList.Count; i++)
            {
                if (nearbyFactionList[i] != faction)
                {
                    // Every neighbouring faction other than the owner is added without a duplicate
                    // check; only the masters added below are checked against the list.
                    attackerList.Add(nearbyFactionList[i]);
                    League league = this.CoreDom.MaskedTraversal.GetLeague(nearbyFactionList[i]);
                    Faction master = this.CoreDom.MaskedTraversal.GetMasterFaction(league);
                    // A neighbour's league master is also added as an attacker, unless the
                    // neighbour has no league, the neighbour is the master itself, the master owns
                    // this system, or the master is already listed.
                    if (league != null && master != nearbyFactionList[i] && master != faction && !attackerList.Contains(master))
                    {
                        attackerList.Add(master);
                    }
                }
            }

            // Returns the same list it was given, which lets the caller cast the result back to
            // its pooled type.
            return attackerList;
        }

        /// <summary>
        /// Gets the potential attackers masked.
        /// </summary>
        /// <param name="starSystem">The star system.</param>
        /// <returns>The result of the operation.</returns>
        private PooledList<Faction> GetPotentialAttackersMasked(StarSystem starSystem)
        {
            // The cast holds because the append method returns its argument, the pooled list
            // fetched here; the caller's using block disposes it.
            return (PooledList<Faction>)this.AppendPotentialAttackersMasked(starSystem, PooledList<Faction>.Get());
        }

        /// <summary>
        /// Appends the potential attackers.
        /// </summary>
        /// <param name="starSystem">The star system.</param>
        /// <param name="attackerList">The attacker list.</param>
        /// <returns>The result of the operation.</returns>
        private IList<Faction> AppendPotentialAttackers(StarSystem starSystem, IList<Faction> attackerList)
        {
            // Unmasked version: it uses NearbyFactionList and starSystem.Faction, and it finds
            // masters through IsVassalFaction rather than by looking up the league.
            var nearbyFactionList = starSystem.Get<Engine.ProximitySys.StarProximity>().NearbyFactionList;
            for (int i = 0; i < nearbyFactionList.Count; i++)
            {
                if (nearbyFactionList[i] != starSystem.Faction)
                {
                    attackerList.Add(nearbyFactionList[i]);
                    // Only vassal neighbours bring in a master, and that master is skipped when it
                    // owns this system or is already in the list.
                    if (nearbyFactionList[i].IsVassalFaction())
                    {
                        var master = nearbyFactionList[i].GetMasterFaction();
                        if (master != starSystem.Faction && !attackerList.Contains(master))
                        {
                            attackerList.Add(master);
                        }
                    }
                }
            }

            return attackerList;
        }

        /// <summary>
        /// Gets the potential attackers.
        /// </summary>
        /// <param name="starSystem">The star system.</param>
        /// <returns>The result of the operation.</returns>
        private PooledList<Faction> GetPotentialAttackers(StarSystem starSystem)
        {
            // Same pooling pattern as GetPotentialAttackersMasked: the returned list is the one
            // fetched here, and the caller disposes it.
            return (PooledList<Faction>)this.AppendPotentialAttackers(starSystem, PooledList<Faction>.Get());
        }

        /// <summary>
        /// Gets the prob win defense heuristic masked.
        /// </summary>
        /// <param name="starSystem">The star system.</param>
        /// <param name="defendingHouse">The defending house.</param>
        /// <param name="attackingHouse">The attacking house.</param>
        /// <param name="atWar">The at war.</param>
        /// <returns>The result of the operation.</returns>
        private float GetProbWinDefenseHeuristicMasked(StarSystem starSystem, House defendingHouse, House attackingHouse, bool atWar)
        {
            // Projected strengths are taken for each house at this system against the other,
            // through the masked military utility.
            FleetStrength attackerStrength = this.MilitaryDom.Utility.GetProjectedStrengthMasked(attackingHouse, starSystem, defendingHouse);
            FleetStrength defenderStrength = this.MilitaryDom.Utility.GetProjectedStrengthMasked(defendingHouse, starSystem, attackingHouse);
            // At war with a weaker defender, the combat predictor gives the estimate. Otherwise,
            // whether at peace or with the defender not weaker by the < comparison, a contest on
            // total strengths is used instead.
            if (atWar && defenderStrength < attackerStrength)
            {
                return CombatPrediction.EstimateProbWinCombat(defenderStrength, attackerStrength);
            }   
            else
            {
                return CombatDom.CalcProbWinContest(defenderStrength.Total, attackerStrength.Total);
            }
        }

        /// <summary>
        /// Gets the prob win defense heuristic.
        /// </summary>
        /// <param name="starSystem">The star system.</param>
        /// <param name="defendingHouse">The defending house.</param>
        /// <param name="attackingHouse">The attacking house.</param>
        /// <param name="atWar">The at war.</param>
        /// <returns>The result of the operation.</returns>
        private float GetProbWinDefenseHeuristic(StarSystem starSystem, House defendingHouse, House attackingHouse, bool atWar)
        {
            // Same rule as GetProbWinDefenseHeuristicMasked, but with unmasked projected
            // strengths.
            FleetStrength attackerStrength = this.MilitaryDom.Utility.GetProjectedStrength(attackingHouse, starSystem, defendingHouse);
            FleetStrength defenderStrength = this.MilitaryDom.Utility.GetProjectedStrength(defendingHouse, starSystem, attackingHouse);
            if (atWar && defenderStrength < attackerStrength)
            {
                return CombatPrediction.EstimateProbWinCombat(defenderStrength, attackerStrength);
            }
            else
            {
                return CombatDom.CalcProbWinContest(defenderStrength.Total, attackerStrength.Total);
            }
        }
    }
}
