/*
 * Prices, for one character, the worth of holding a star system as leader or archon of the faction
 * that holds it, and turns the gap between a masked estimate and a true-state estimate into a
 * negotiation utility factor. The masked path reads every fact through CoreDom.MaskedTraversal,
 * while the prototypical path reads the entities directly. Each path first returns 0 for the
 * system's current ruler and for anyone who is neither leader nor archon. Otherwise it gets a
 * defendability and passes it to the matching three-argument overload, which multiplies economy,
 * military, loyalty, distance and reachability terms together. AddTo loads the system, label,
 * gaining faction and multiplier into this shared instance, and GetValue and AppendName then read
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation
{
    internal class SystemOwnershipUtility : UtilityFactor
    {
        #region Constants & Enums

        /// <summary>
        /// Debug lines in the utility methods are written only when this flag and log4net's debug
        /// level are both on; with the flag false, the short-circuit stops the interpolated strings
        /// from ever being built.
        /// </summary>
        private static readonly bool IsDetailedLoggingEnabled = false;
        private static readonly ILog Log = LogManager.GetLogger(typeof(SystemOwnershipUtility));
        
        /// <summary>
        /// A leader values a system's base wealth at 12.5 times and an archon at 6.25 times; the
        /// two military constants below scale the ruling house's strength for leader and archon in
        /// the same way.
        /// </summary>
        public const float VassalSystemEconomyMultiplier = 12.5f;
        public const float IndirectVassalSystemEconomyMultiplier = 6.25f;
        public const float VassalMilitaryMultiplier = 0.375f;
        public const float IndirectVassalMilitaryMultiplier = 0.28125f;
        /// <summary>
        /// The distance factor is 1 - steps / 30, with a floor of 0.1: 6 steps gives 0.8, and 27 or
        /// more steps give 0.1.
        /// </summary>
        public const float MinDistanceMultiplier = 0.1f;
        public const float StepDistanceDivisor = 30;

        /// <summary>
        /// Halves the utility when MapDom.FactionFragmentation reports that the system cannot reach
        /// the capital for the character's house.
        /// </summary>
        public const float FragmentationMultiplier = 0.5f;

        #endregion

        #region Fields

        private readonly CoreDom CoreDom;
        private readonly MilitaryDom MilitaryDom;
        private readonly RelationshipsDom RelationshipsDom;
        private readonly KinshipDom KinshipDom;
        private readonly PoliticsDom PoliticsDom;
        private readonly MapDom MapDom;

        /// <summary>
        /// Per-use state that only AddTo writes and that GetValue and AppendName read, so these
        /// fields always describe the most recent AddTo call.
        /// </summary>
        private TextType Text;
        private StarSystem StarSystem;
        private Faction GainingFaction;
        private float Multiplier;

        public enum TextType
        {
            GainLoss, Wealth
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Domain services are fetched once here; the base factor gets a null name, and AppendName
        /// supplies the label instead.
        /// </summary>
        public SystemOwnershipUtility(Game game) : base(game, null)
        {
            CoreDom = Game.Domains.Get<CoreDom>();
            MilitaryDom = Game.Domains.Get<MilitaryDom>();
            RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
            KinshipDom = Game.Domains.Get<KinshipDom>();
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
            MapDom = Game.Domains.Get<MapDom>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each term is 0 when its own view finds the character to be the system's ruler, or
        /// neither leader nor archon, so the two views can disagree and produce a nonzero gap in
        /// either direction.
        /// </summary>
        public override float GetValue(Character character)
        {
            return (GetUtilityFromMasked(character, StarSystem) - GetPrototypicalUtility(character, StarSystem)) * Multiplier;
        }

        public override void AppendName(Character character, LazyText text, TextContext context)
        {
            // GainLoss says Gained when the character's true faction is the stored gaining faction
            // and Lost otherwise; Wealth ignores the faction.
            switch (Text)
            {
                case TextType.GainLoss:
                    if (character.GetFaction() == GainingFaction)
                        text.Append("Gained ", StarSystem);
                    else
                        text.Append("Lost ", StarSystem);
                    break;
                case TextType.Wealth:
                    text.Append("Wealth of ", StarSystem);
                    break;
            }
        }

        public void AddTo(IList<IUtilityFactor> factorList, StarSystem starSystem, TextType text = TextType.GainLoss, Faction gainingFaction = null, float multiplier = 1)
        {
            // The arguments are stored on this object and the object itself is appended, not a
            // copy, so another AddTo for a different system changes what every earlier entry in
            // any list reports.
            StarSystem = starSystem;
            Text = text;
            GainingFaction = gainingFaction;
            Multiplier = multiplier;

            factorList.Add(this);
        }

        /// <remarks>
        /// Based on <see cref="GetPrototypicalUtility"/>
        /// WARNING : Remember to keep this in sync with that method.
        /// </remarks>
        public float GetUtilityFromMasked(Character character, StarSystem starSystem)
        {
            // Stays 0 unless, in the masked view, the character is not the system's ruler but is
            // the leader or archon of the system's faction.
            float utility = 0;

            Character currentRuler = CoreDom.MaskedTraversal.GetCurrentRuler(starSystem);
            if (character != currentRuler)
            {
                // The leader and archon are looked up on the system's masked faction, not on the
                // character's faction.
                Faction masterFaction = CoreDom.MaskedTraversal.GetFaction(starSystem);
                Character currentLeader = CoreDom.MaskedTraversal.GetCurrentLeader(masterFaction);
                Character currentArchon = CoreDom.MaskedTraversal.GetCurrentArchon(masterFaction);
                if (character == currentLeader || character == currentArchon)
                {
                    // Defendability is measured from the character's own masked faction toward the
                    // system.
                    float defendability = MilitaryDom.Utility.GetDefendabilityMasked(CoreDom.MaskedTraversal.GetFaction(character), starSystem);

                    // The overload repeats the ruler and role checks, so calling it directly gives
                    // the same 0 for characters who fail them.
                    utility = GetUtilityFromMasked(character, starSystem, defendability);

                    if (IsDetailedLoggingEnabled && Log.IsDebugEnabled) Log.Debug($"Utility (MASKED) of {starSystem} (in {masterFaction}) to {character}: {utility} (def={defendability})");
                }
            }

            return utility;
        }

        /// <remarks>
        /// Based on <see cref="GetUtilityFromUnmasked"/>
        /// WARNING : Remember to keep this in sync with that method.
        /// </remarks>
        public float GetUtilityFromMasked(Character character, StarSystem starSystem, float defendability)
        {
            float utility = 0;

            Character currentRuler = CoreDom.MaskedTraversal.GetCurrentRuler(starSystem);
            if (character != currentRuler)
            {
                Faction masterFaction = CoreDom.MaskedTraversal.GetFaction(starSystem);
                Character currentLeader = CoreDom.MaskedTraversal.GetCurrentLeader(masterFaction);
                Character currentArchon = CoreDom.MaskedTraversal.GetCurrentArchon(masterFaction);
                if (character == currentLeader || character == currentArchon)
                {
                    // A character who is both leader and archon is priced with the leader
                    // multipliers.
                    bool isVassal = character == currentLeader;

                    // Base wealth is scaled by role and then reduced by the vassal-limit income
                    // penalty, which lies in 0..1: base wealth 4 for a leader gives 50, and a
                    // penalty of 0.25 leaves 37.5.
                    float preVLecon = starSystem.Get<Engine.EconomySys.StarEconomy>().GetMaskedBaseWealthGenerated() * (isVassal ? VassalSystemEconomyMultiplier : IndirectVassalSystemEconomyMultiplier);
                    float econ = preVLecon * (1 - PoliticsDom.VassalLimitUtilityFactor.GetIncomePenaltyMasked(character));

                    // Military value comes from the strength of the system's ruling house, not the
                    // character's house, scaled by role: a strength of 40 gives 15 for a leader.
                    float mil = MilitaryDom.GetStrength(CoreDom.MaskedTraversal.GetRulingHouse(starSystem)).Total * (isVassal ? VassalMilitaryMultiplier : IndirectVassalMilitaryMultiplier);

                    float loy = GetLoyaltyMultiplierMasked(starSystem, character);

                    // Distance is counted in steps from the home system of the character's house.
                    House leaderHouse = CoreDom.MaskedTraversal.GetHouse(character);
                    StarSystem leaderHomeSystem = CoreDom.MaskedTraversal.GetHomeSystem(leaderHouse);
                    float dist = Math.Max(MinDistanceMultiplier, 1f - leaderHomeSystem.GetStepDistance(starSystem) / StepDistanceDivisor);

                    float frag = MapDom.FactionFragmentation.CanReachCapitalMasked(starSystem, CoreDom.MaskedTraversal.GetHouse(character)) ? 1f : FragmentationMultiplier;

                    // Continuing the example with defendability 0.8, loyalty 1, 6 steps (dist 0.8)
                    // and a reachable capital: (37.5 * 0.8 + 15) * 1 * 0.8 * 1 = 36. A loyalty of
                    // 0 sets the whole value to 0.
                    utility = (econ * defendability + mil) * loy * dist * frag;

                    if (IsDetailedLoggingEnabled && Log.IsDebugEnabled) Log.Debug($"Utility (MASKED) of {starSystem} to {character}: {utility} (preVLecon={preVLecon},econ={econ},mil={mil},loy={loy},dist={dist},frag={frag})");
                }
            }

            return utility;
        }

        /// <remarks>
        /// Keep in sync with <see cref="GetUtilityFromMasked(Character, StarSystem)"/>
        /// </remarks>
        public float GetPrototypicalUtility(Character character, StarSystem starSystem)
        {
            float utility = 0;

            // The same gate as the masked version, but the ruler, leader and archon are read
            // straight from the system.
            Character currentRuler = starSystem.GetCurrentRuler();
            if (character != currentRuler)
            {
                Character currentLeader = starSystem.GetCurrentLeader();
                Character currentArchon = starSystem.GetCurrentArchon();
                if (character == currentLeader || character == currentArchon)
                {
                    // Defendability here uses the character's true faction.
                    float defendability = MilitaryDom.Utility.GetDefendability(character.GetFaction(), starSystem);

                    utility = GetUtilityFromUnmasked(character, starSystem, defendability);

                    if (IsDetailedLoggingEnabled && Log.IsDebugEnabled) Log.Debug($"Utility of {starSystem} (in {starSystem.Faction}) to {character}: {utility} (def={defendability})");
                }
            }

            return utility;
        }
        /// <summary>
        /// The true-state counterpart of the three-argument masked overload, with the same
        /// constants and product; wealth, strength, loyalty, home system and reachability are read
        /// from the entities, not through MaskedTraversal.
        /// </summary>
        public float GetUtilityFromUnmasked(Character character, StarSystem starSystem, float defendability)
        {
            float utility = 0;

            Character currentRuler = starSystem.GetCurrentRuler();
            if (character != currentRuler)
            {
                Character currentLeader = starSystem.GetCurrentLeader();
                Character currentArchon = starSystem.GetCurrentArchon();
                if (character == currentLeader || character == currentArchon)
                {
                    bool isVassal = character == currentLeader;

                    float preVLecon = starSystem.Get<Engine.EconomySys.StarEconomy>().GetBaseWealthGenerated() * (isVassal ? VassalSystemEconomyMultiplier : IndirectVassalSystemEconomyMultiplier);
                    float econ = preVLecon * (1 - PoliticsDom.VassalLimitUtilityFactor.GetIncomePenaltyUnmasked(character));

                    float mil = MilitaryDom.GetStrength(starSystem.RulingHouse).Total * (isVassal ? VassalMilitaryMultiplier : IndirectVassalMilitaryMultiplier);

                    float loy = GetLoyaltyMultiplier(starSystem, character);

                    float dist = Math.Max(MinDistanceMultiplier, 1f - character.House.HomeSystem.GetStepDistance(starSystem) / StepDistanceDivisor);

                    float frag = MapDom.FactionFragmentation.CanReachCapital(starSystem, character.House) ? 1f : FragmentationMultiplier;

                    utility = (econ * defendability + mil) * loy * dist * frag;

                    if (IsDetailedLoggingEnabled && Log.IsDebugEnabled) Log.Debug($"Utility of {starSystem} to {character}: {utility} (preVLecon={preVLecon},econ={econ},mil={mil},loy={loy},dist={dist},frag={frag})");
                }
            }

            return utility;
        }

        /// <summary>
        /// Within the same faction, returns the average of 1 and the sum of half the
        /// ruler–sovereign mutual approval plus their kinship: both at 0 give 0.5, and approval 2
        /// with kinship 1 gives 1.5. For a sub-faction whose master is the sovereign's faction, it
        /// multiplies two such terms by a share-based increase. In every other case it returns 0.
        /// </summary>
        private float GetLoyaltyMultiplierMasked(StarSystem starSystem, Character sovereign)
        {
            Faction sovereignFaction = CoreDom.MaskedTraversal.GetFaction(sovereign);
            Faction starSystemFaction = CoreDom.MaskedTraversal.GetFaction(starSystem);
            Character currentRuler = CoreDom.MaskedTraversal.GetCurrentRuler(starSystem);

            if (starSystemFaction == sovereignFaction)
            {
                return (
                    1 + RelationshipsDom.SumMutualApprovalsDirty(currentRuler, sovereign) * 0.5f /* Note: Using unmasked not masked */
                    + KinshipDom.CalculateKinshipFactorMasked(sovereign, currentRuler)
                ) / 2;
            }
            else if (sovereignFaction == CoreDom.MaskedTraversal.GetMasterFaction(starSystemFaction))
            {
                // For a sub-faction, loyalty runs through its leader: first the sovereign to that
                // leader, then that leader to the system's ruler.
                Telmetra.StarDynasties.Engine.Data.Entities.League sovereignLeague = CoreDom.MaskedTraversal.GetLeague(sovereignFaction);

                // The league's system list is disposed when the using block ends, so it is read
                // only inside the block.
                using (PooledList<StarSystem> leagueSystems = CoreDom.MaskedTraversal.GetSystems(sovereignLeague))
                {
                    // numSystems is a float, so both shares below use float division.
                    float numSystems = CoreDom.MaskedTraversal.GetSystems(starSystemFaction).Count;

                    // parentCapitalShare is the sub-faction's share of all league systems, and
                    // systemShare is its size relative to the sovereign's own faction: 3 systems
                    // out of 12 in the league, with a sovereign holding 6, give 0.25 and 0.5.
                    float parentCapitalShare = numSystems / leagueSystems.Count;

                    float systemShare = numSystems / CoreDom.MaskedTraversal.GetSystems(sovereignFaction).Count;

                    // Both shares go through ExtraMath.LinearMapClamp with fixed breakpoints, one
                    // of which reuses MinDistanceMultiplier (0.1), and the two results are
                    // multiplied.
                    float loyaltyIncrease = ExtraMath.LinearMapClamp(parentCapitalShare, 0.25f, 0.5f, 0.75f, 1f, 0.4f, MinDistanceMultiplier) * ExtraMath.LinearMapClamp(systemShare, 0.5f, 1f, 2f, 1f, 0.75f, 0.5f);

                    Character leader = CoreDom.MaskedTraversal.GetCurrentLeader(starSystem);

                    return (1 + RelationshipsDom.SumMutualApprovalsDirty(leader, sovereign) * 0.5f /* Note: Using unmasked not masked */
                        + KinshipDom.CalculateKinshipFactorMasked(sovereign, leader)
                    ) / 2
                    *
                    (1 + RelationshipsDom.SumMutualApprovalsDirty(currentRuler, leader) * 0.5f /* Note: Using unmasked not masked */
                        + KinshipDom.CalculateKinshipFactorMasked(leader, currentRuler)
                    ) / 2
                    *
                    loyaltyIncrease;
                }
            }

            return 0;
        }

        /// <summary>
        /// The true-state counterpart of GetLoyaltyMultiplierMasked, with the same branches and
        /// constants; here the kinship terms use the unmasked CalculateKinshipFactor.
        /// </summary>
        private float GetLoyaltyMultiplier(StarSystem starSystem, Character sovereign)
        {
            Faction sovereignFaction = sovereign.GetFaction();
            Character currentRuler = starSystem.GetCurrentRuler();

            if (sovereignFaction == starSystem.Faction)
            {
                return (
                    1 + RelationshipsDom.SumMutualApprovalsDirty(currentRuler, sovereign) * 0.5f
                    + KinshipDom.CalculateKinshipFactor(sovereign, currentRuler)
                ) / 2;
            }
            else if (sovereignFaction == starSystem.Faction.GetMasterFaction())
            {
                Telmetra.StarDynasties.Engine.Data.Entities.League sovereignLeague = sovereignFaction.League;
                Character leader = starSystem.GetCurrentLeader();

                // The (float) casts keep these divisions from truncating to whole numbers.
                float parentCapitalShare = starSystem.Faction.SystemList.Count / (float)sovereignLeague.GetNumSystems();

                float systemShare = starSystem.Faction.SystemList.Count / (float)sovereignFaction.SystemList.Count;

                float loyaltyIncrease = ExtraMath.LinearMapClamp(parentCapitalShare, 0.25f, 0.5f, 0.75f, 1f, 0.4f, MinDistanceMultiplier) * ExtraMath.LinearMapClamp(systemShare, 0.5f, 1f, 2f, 1f, 0.75f, 0.5f);

                return (
                    1 + RelationshipsDom.SumMutualApprovalsDirty(leader, sovereign) * 0.5f
                    + KinshipDom.CalculateKinshipFactor(sovereign, leader)
                ) / 2
                *
                (
                    1 + RelationshipsDom.SumMutualApprovalsDirty(currentRuler, leader) * 0.5f
                    + KinshipDom.CalculateKinshipFactor(leader, currentRuler)
                ) / 2
                *
                loyaltyIncrease;
            }

            return 0;
        }

        #endregion
    }

}
