/*
 * Scores how well off a character is by adding up per-domain utility factors and a few terms
 * worked out here, and holds the tuning constants and curves those factors share. The constructor
 * fetches each domain from the game once, so those domains have to exist when it runs. Evaluate
 * adds more groups of factors as the character passes the current, ruler and leader checks. The
 * defence helpers turn combat-map predictions against a house into either a product of survival
 * factors or a summed penalty, scaling each threat down for masters, peace, approval and kinship.
 * DimValLossAvert bends raw values onto a log curve that weighs losses at double.
 */
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;
using Telmetra.StarDynasties.Engine.Inheritance;
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.SocialRank;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys;
using Telmetra.StarDynasties.Engine.Marriage;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility {
    internal class PrototypicalUtility {
        public const float WealthMultiplier = 0.25f;
        /// <summary>
        /// Read from the cost table during type initialization, so unlike the const fields it is
        /// not a compile-time value.
        /// </summary>
        public static readonly float WealthCurveMatch = Telmetra.StarDynasties.Engine.Actions.Cost.Money_Exorbitant.Money;


        public const float GeneralOpinionMultiplier = 20f;
        public const float GeneralOpinionMatch = 20f;


        /// <summary>
        /// Each rank table below has five entries, so reading one with a rank index outside 0 to 4
        /// would throw.
        /// </summary>
        public static readonly float[] CrimeStrengthMultiplierByCriminalRank
            = { 1.75f, 1.5f, 1.25f, 1.0f, 0.75f };
        public static readonly float[] CrimeStrengthMultiplierByVictimRank
            = { 3.0f, 6.0f, 9.0f, 12.0f, 15.0f };
        /// <summary>
        /// The victim-rank crime table with the sign flipped, so grievances cost exactly what the
        /// matching crime would weigh.
        /// </summary>
        public static readonly float[] GrievanceStrengthMultiplierByVictimRank
            = { -3.0f, -6.0f, -9.0f, -12.0f, -15.0f };
        public static readonly float[] CallableFavourMultiplierByRank
            = { 1.0f, 2.0f, 3.0f, 4.0f, 5.0f };
        /// <summary>
        /// The callable-favour table negated, so owing a favour of a given rank offsets calling one
        /// of the same rank.
        /// </summary>
        public static readonly float[] OwedFavourMultiplierByRank
            = { -1.0f, -2.0f, -3.0f, -4.0f, -5.0f };

        public static readonly float[] ValueOfRank
            = { 0, 10.0f, 30.0f, 90.0f, 110.0f };
        /// <summary>
        /// Doubles with each rank, from 1 to 16; KinMatch is the next doubling after the top entry.
        /// </summary>
        public static readonly float[] KinMultiplierByRank
            = { 1.0f, 2.0f, 4.0f, 8.0f, 16.0f };
        public const float KinMatch = 32f;

        public const float ValueOfRulingClaimStep = 12f;
        public const float ValueOfLeadingClaimStep = 25f;

        //despise a person who knows all your secrets.
        public const float ValueOfBeingImplicatedInSecret = -10f;
        /// <summary>
        /// Negative so that the loss branch of DimValLossAvert gets it; it uses the magnitude, 100,
        /// as the point where a loss reaches twice its size.
        /// </summary>
        public const float SecretMatch = -100f;

        public const float RelationshipWithMasterMultiplier = 100f;

        /// <summary>
        /// Gains shrink with each extra heir: 50 for the first, then 25 more, then 10 more.
        /// </summary>
        public static readonly float[] ValueOfNumHeir = { 0.0f, 50.0f, 75.0f, 85.0f };

        public const float HouseScoreMultiplier = 1.0f;

        public const float EconomySizeToInfrastructureLevelMultiplier = 5.0f;
        public const float HomeSystemEconomyMultiplier = 25.0f;
        /// <summary>
        /// Symmetric around the middle entry, which is the only one with no penalty.
        /// </summary>
        public readonly static float[] HouseComfortUtility = { -20.0f, -10.0f, 0.0f, -10.0f, -20.0f };

        public const float HouseMilitaryMultiplier = 0.5f;
        //This still isn't always enough to resolve all wars.
        public readonly static float[] HomeSystemPWCMapFrom = { 0.0f, 0.25f, 0.5f, 0.75f, 1.0f };
        public readonly static float[] HomeSystemPWCMapTo = { -350.0f, -225.0f, -125.0f, -50.0f, 0.0f };

        public const float ValueOfOwningClaimStep = 10f;
        public const float ValueOfMasterClaimStep = 15f;

        //You can go to war to acheive opportunity! But you probably won't.
        //This also needs to be weighed against the possibility of conquest.
        public const float TerritoryMatch = 1000f;


        public const float VassalSystemEconomyMultiplier = 12.5f;
        /// <summary>
        /// Half the direct vassal value, just as the indirect military multiplier 0.28125 equals
        /// 0.375 times IndirectVassalPWCMultiplier.
        /// </summary>
        public const float IndirectVassalSystemEconomyMultiplier = 6.25f;

        public const float VassalMilitaryMultiplier = 0.375f;
        public const float IndirectVassalMilitaryMultiplier = 0.28125f;

        /// <summary>
        /// Rises faster than linearly, so the top breakpoint pairs PWC 1 with 1.35.
        /// </summary>
        public readonly static float[] ConquerPWCMapFrom = { 0.0f, 0.25f, 0.5f, 0.75f, 1.0f };
        public readonly static float[] ConquerPWCMapTo = { 0.0f, 0.125f, 0.35f, 0.65f, 1.35f };

        public const float IndirectVassalPWCMultiplier = 0.75f;
        public const float AttackerIsMasterOrSubjectPWCMultiplier = 0.5f;
        public const float AttackerAtPeacePWCMultiplier = 0.5f;

        public const float StepDistanceDivisor = 30f;
        public const float MinDistanceMultiplier = 0.1f;

        //lose twice as much utility as you gain
        const double LossMultiplier = 2.0f;

        //This can project loss aversion
        public static float DimValLossAvert(float x, float matchValue = 1.0f) {
            // Zero returns early; both curves would also give 0 there.
            if (x == 0)
                return 0;
            // The gain branch returns exactly matchValue when x equals matchValue, since log2(2)
            // is 1; with matchValue 1, x = 3 gives log2(4) = 2, so growth flattens above the
            // match.
            if (x > 0)
                return (float)(matchValue * System.Math.Log((x / matchValue) + 1.0f) / System.Math.Log(2.0f));
            // For a negative matchValue, such as SecretMatch, its magnitude is used, so a negative x
            // takes this branch and 1 - x/|matchValue| stays above 1 for any negative x.
            return (float)(System.Math.Abs(matchValue) * -1 * LossMultiplier * System.Math.Log((1.0f - (x / System.Math.Abs(matchValue)))) / System.Math.Log(2.0f));
        }

        /// <summary>
        /// Domain services fetched once in the constructor and reused on every evaluation.
        /// </summary>
        readonly Game Game;
        readonly EconomyDom EconomyDom;
        readonly OpinionDom OpinionDom;
        readonly MoralityDom MoralityDom;
        readonly SocialRankDom SocialRankDom;
        readonly KinshipDom KinshipDom;
        readonly PoliticsDom PoliticsDom;
        readonly ClaimsDom ClaimsDom;
        readonly InheritanceDom InheritanceDom;
        readonly RolesDom RolesDom;
        readonly ChildrenDom ChildrenDom;
        readonly CombatDom CombatDom;
        readonly MilitaryDom MilitaryDom;
        readonly RelationshipsDom RelationshipsDom;
        readonly CoreDom CoreDom;
        readonly WarDom WarDom;
        readonly MarriageDom MarriageDom;
        public PrototypicalUtility(Game game) {
            Game = game;
            EconomyDom = Game.Domains.Get<EconomyDom>();
            OpinionDom = Game.Domains.Get<OpinionDom>();
            MoralityDom = Game.Domains.Get<MoralityDom>();
            SocialRankDom = Game.Domains.Get<SocialRankDom>();
            KinshipDom = Game.Domains.Get<KinshipDom>();
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
            ClaimsDom = Game.Domains.Get<ClaimsDom>();
            InheritanceDom = Game.Domains.Get<InheritanceDom>();
            RolesDom = Game.Domains.Get<RolesDom>();
            ChildrenDom = Game.Domains.Get<ChildrenDom>();
            CombatDom = Game.Domains.Get<CombatDom>();
            MilitaryDom = Game.Domains.Get<MilitaryDom>();
            RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
            CoreDom = Game.Domains.Get<CoreDom>();
            WarDom = Game.Domains.Get<WarDom>();
            MarriageDom = Game.Domains.Get<MarriageDom>();
        }

        /// <summary>
        /// Factors that always apply are added first. Current characters add heirs. Rulers also add
        /// house scores, comfort, home economy, combat participation and political comfort. Leaders
        /// also add owning and master claims, home safety, territory and expansion.
        /// </summary>
        public float Evaluate(Character character) {
            float value = 0f;

            value += EconomyDom.WealthUtilityFactor.GetPrototypicalUtility(character);
            value += OpinionDom.GeneralOpinionUtilityFactor.GetPrototypicalUtility(character);
            value += MoralityDom.GrievancesUtilityFactor.GetPrototypicalUtility(character);
            value += MoralityDom.CrimesAccountableForUtilityFactor.GetPrototypicalUtility(character);
            value += MoralityDom.OwedFavourUtilityFactor.GetPrototypicalUtility(character);
            value += MoralityDom.OwesFavourUtilityFactor.GetPrototypicalUtility(character);
            value += SocialRankDom.RankUtilityFactor.GetPrototypicalUtility(character);
            value += KinshipDom.AllKinUtilityFactor.GetPrototypicalUtility(character);
            value += MarriageDom.FOMOBetterMatchUtilityFactor.GetPrototypicalUtility(character);
            value += PoliticsDom.AllAlliesValueUtilityFactor.GetPrototypicalUtility(character);

            // Each ruling claim adds 12 per strength step, so a claim whose Strength casts to 3
            // adds 36.
            foreach (var claim in character.Get<CharacterClaims>().RulingClaims)
                value += ValueOfRulingClaimStep * (int)claim.Strength;

            value += ClaimsDom.LeadingClaimsUtilityFactor.GetPrototypicalUtility(character);

            float negativeValue = 0f;
            // Secrets are summed raw and bent once: three severity-5 secrets give -150, which the
            // curve turns into about -264, not three separately curved losses.
            foreach (var secret in character.Get<CharacterSecrets>().SecretList)
                negativeValue += secret.Severity * ValueOfBeingImplicatedInSecret;
            // With SecretMatch, a summed -100 becomes -200 and -300 becomes -400, so the loss
            // keeps growing but more slowly.
            value += DimValLossAvert(negativeValue, SecretMatch);

            value += PoliticsDom.MasterRelationshipUtilityFactor.GetPrototypicalUtility(character);

            if (character.IsCurrent()) {
                // The number of heirs adds its share to value.
                value += InheritanceDom.NumberOfHeirsUtilityFactor.GetPrototypicalUtility(character);
                if (character.IsRuler()) {
                    House ruler_H = character.House;
                    value += RolesDom.HouseScoresUtilityFactor.GetPrototypicalUtility(character);

                    value += ChildrenDom.HouseComfortUtilityFactor.GetPrototypicalUtility(character);
                    value += EconomyDom.HomeSystemEconomyUtilityFactor.GetPrototypicalUtility(character);

                    value += CombatDom.CombatParticipationUtilityFactor.GetPrototypicalUtility(character);
                    value += PoliticsDom.PoliticalComfortUtilityFactor.GetPrototypicalUtility(character);
                    // Tested only inside the ruler branch, so a leader who is not a ruler gets
                    // none of these terms.
                    if (character.IsLeader()) {
                        Faction ruler_F = ruler_H.GetFaction();

                        CombatMap CombatMap = ruler_F.IsMasterFaction()
                            ? (CombatMap)ruler_F.League.Get<LeagueCombatMap>()
                            : ruler_F.Get<FactionCombatMap>();

                        value += ClaimsDom.ChangeOwningClaimUtilityFactor.GetPrototypicalUtility(character);
                        value += ClaimsDom.MasterClaimsUtilityFactor.GetPrototypicalUtility(character);

                        value += CombatDom.SafetyOfHomeSystemUtilityFactor.GetPrototypicalUtility(character);
                        value += PoliticsDom.DomainTerritoryUtility.GetPrototypicalUtility(character);
                        value += PoliticsDom.ExpansionOpportunityUtility.GetPrototypicalUtility(character);
                    }
                }
            }

            return value;
        }



        //how defendable the system is against people harassing it
        public float GetDefendability(Character character, StarSystem system) {
            // Uses the league-wide combat map when the faction is a master faction, otherwise the
            // faction's own map, then hands over to the overload.
            Faction house_F = character.GetFaction();

            CombatMap CombatMap = house_F.IsMasterFaction()
                ? (CombatMap)house_F.League.Get<LeagueCombatMap>()
                : house_F.Get<FactionCombatMap>();

            return GetDefendability(character, CombatMap, system);
        }

        //how defendable the system is for the house against people harassing it
        public float GetDefendability(Character character, CombatMap combatMap, StarSystem system) {
            // Starts at 1 and multiplies by 1 minus the adjusted PWC of each predicted opponent,
            // so every extra threat can only lower the result.
            Faction house_F = CharacterExtensions.GetFaction(character);

            float value = 1.0f;
            // The defenders list is disposed when the using block ends, so it must not be used
            // past the loop.
            using (var possibleDefenders = (Memory.Collections.PooledList<CombatMap.CombatPrediction>)combatMap.AppendDefenses(system, character.House)) {
                for (int i = 0; i < possibleDefenders.Count; i++) {
                    var P = possibleDefenders[i];
                    House enemy_H = P.OpponentHouse;
                    // Only an opponent that is our master is halved here, while
                    // GetUtilityFromHomeSystemDefense halves either direction.
                    float enemy_PWC = P.OpponentPWC;

                    //divide by 2 if they're the master
                    if (CoreDom.Traversal.IsMaster(enemy_H, character.House))
                        enemy_PWC *= PrototypicalUtility.AttackerIsMasterOrSubjectPWCMultiplier;

                    //divide by 2 if they are at peace with us
                    if (!WarDom.AreAtWar(enemy_H.GetFaction(), house_F))
                        enemy_PWC *= PrototypicalUtility.AttackerAtPeacePWCMultiplier;

                    // Approval plus kinship is floored at 0, so hostility never raises the threat.
                    // For example, PWC 0.8 is halved to 0.4 at peace, and a sum of 0.6 scales it
                    // by 0.7 to 0.28, leaving a factor of 0.72 for that opponent.
                    enemy_PWC *= 1.0f - System.Math.Max(0f, RelationshipsDom.GetApprovalTowards(enemy_H.GetCurrentHead(), character)
                        + KinshipDom.CalculateKinshipFactor(character, enemy_H.GetCurrentHead(), false)) * 0.5f;

                    value *= 1.0f - enemy_PWC;
                }
            }
            return value;
        }

        //gets a utility value when deciding whether to extend an embargo to your suzerain
        //asserts that combatMap is from perspective of wherever our master or highest governing faction is
        public float GetUtilityFromHomeSystemSafety(House house, CombatMap combatMap) {
            // Sums one home-system defence penalty per relevant neighbour and expects combatMap to
            // be seen from our master or highest governing faction.
            float value = 0f;
            Faction faction = house.GetFaction();

            //we're independent, we're not considering being possibly annexed by an enemy faction
            IProximityChecker P = house.HomeSystem.Get<IProximityChecker>();
            // In our own league only a vassal counts, measured against its master faction; every
            // other nearby league is counted through its master faction.
            for (int j = 0; j < P.NearbyLeagueList.Count; j++) {
                if (P.NearbyLeagueList[j] == faction.League) {
                    if (faction.IsVassalFaction())
                        value += GetUtilityFromHomeSystemDefense(combatMap.GetDefense(faction.GetMasterFaction(), house.HomeSystem));
                } else value += GetUtilityFromHomeSystemDefense(combatMap.GetDefense(P.NearbyLeagueList[j].MasterFaction, house.HomeSystem));
            }

            // Our own faction and any master faction are skipped here, so only non-master factions
            // add a term.
            for (int j = 0; j < P.NearbyFactionList.Count; j++) {
                if (P.NearbyFactionList[j] != faction && !P.NearbyFactionList[j].IsMasterFaction())
                    value += GetUtilityFromHomeSystemDefense(combatMap.GetDefense(P.NearbyFactionList[j], house.HomeSystem));
            }
            return value;
        }

        public float GetUtilityFromHomeSystemDefense(CombatMap.CombatPrediction defense) {
            House house = defense.House;
            House enemy_H = defense.OpponentHouse;
            Character head = house.GetCurrentHead();
            Character enemy_head = enemy_H.GetCurrentHead();
            // The mapped value is a penalty, 0 or below according to HomeSystemPWCMapTo. It is
            // then halved when either house is master of the other and halved again when the two
            // factions are at peace.
            float enemy_PWC = defense.PWC.LinearMapClamp(HomeSystemPWCMapFrom, HomeSystemPWCMapTo);

            //divide by 2 if they're the master
            if (CoreDom.Traversal.IsEitherMasterOfOther(enemy_H, house))
                enemy_PWC *= PrototypicalUtility.AttackerIsMasterOrSubjectPWCMultiplier;

            //divide by 2 if they are at peace with us
            if (!WarDom.AreAtWar(enemy_H.GetFaction(), house.GetFaction()))
                enemy_PWC *= PrototypicalUtility.AttackerAtPeacePWCMultiplier;

            // Unlike GetDefendability the sum is not floored and carries a +1, so neutral approval
            // and no kinship still scale the penalty by 0.67. For example, PWC 0.5 maps to -125,
            // peace halves it to -62.5, and the scaling gives about -41.9.
            enemy_PWC *= 1.0f - (1.0f + RelationshipsDom.GetApprovalTowards(enemy_head, head)
                + KinshipDom.CalculateKinshipFactor(head, enemy_head, false)) * 0.33f;

            return enemy_PWC;
        }

        /// <summary>
        /// The same-faction case is checked first. When the character's faction is the owning
        /// faction's master, the result is a product of two halved terms. Any other relation gives
        /// 0.
        /// </summary>
        public float GetRulerMultiplier(StarSystem starSystem, Faction owningFaction, Character character) {
            Faction characterFaction = character.GetFaction();
            Character ruler = starSystem.GetCurrentRuler();
            if (characterFaction == owningFaction) {
                // Only this branch uses the dirty approval value; approval 0.2 with no kinship
                // gives (1 + 0.2) * 0.5 = 0.6.
                return (1f + RelationshipsDom.GetApprovalDirtyTowards(ruler, character) + KinshipDom.CalculateKinshipFactor(character, ruler, false)) * 0.5f;
            } else if (characterFaction == owningFaction.GetMasterFaction()) {
                //if they are directly our lord
                Character masterLord = owningFaction.GetCurrentLeader();
                // The first term links the character with the owning faction's leader and the
                // second links that leader with the ruler, so two 0.6 terms give 0.36.
                return (1f + RelationshipsDom.GetApprovalTowards(masterLord, character) + KinshipDom.CalculateKinshipFactor(character, masterLord, false)) * 0.5f
                    * (1f + RelationshipsDom.GetApprovalTowards(ruler, masterLord) + KinshipDom.CalculateKinshipFactor(masterLord, ruler, false)) * 0.5f;
            } return 0f;
        }
    }
}
