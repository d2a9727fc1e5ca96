/*
 * Decides whether a victim may ask for justice against a criminal, or an executor may offer it. It
 * chooses which house must deliver that justice and records the resulting charge on the victim,
 * the criminal and that house. The validity checks (CanRequestJusticeAgainst, CanOfferJustice,
 * CanRequestJusticeAgainstAI) all rely on GetHouseToCharge, as do Charge and CreateCharge.
 * OfferJustice puts a decision to the victim, whose choices lead to Charge or RefuseJusticeOffer.
 * Awake must run first, because it caches the other domains and builds the decision model those
 * calls use. The domain also turns the player house's outstanding charges into suggestions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Suggestions;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Text.Parsing;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Charging {
    [After(typeof (TraitDom))]
    [After(typeof (ProximityDom))]
    internal class ChargingDom : Domain, ISuggestionGenerator {
        /// <summary>
        /// Cooldown in years. An archived charge with the same criminal, victim and responsible
        /// house blocks a new request or offer if it was created less than this long ago. For
        /// example, a charge created 4 years ago has a creation tick above now minus 10 years, so
        /// the request is refused with a visible reason.
        /// </summary>
        internal const float TimeBeforeAbleToReRequestJusticeInYears = 10;

        /// <summary>
        /// Sibling domains cached by Awake. They stay null until Awake has run, so no other method
        /// here may be called before it.
        /// </summary>
        private KinshipDom KinshipDom;
        private CoreDom CoreDom;
        private PoliticsDom PoliticsDom;
        private MoralityDom MoralityDom;
        private VisibilityDom VisibilityDom;
        private WarDom WarDom;
        private PersonalDom PersonalDom;
        private EmotionDom EmotionDom;

        /// <summary>
        /// Decision model the victim evaluates when justice is offered. RefuseJusticeOffer casts
        /// element 0 back to DecisionFactorSum to read its lowest factor, so that sum must stay
        /// first in the list.
        /// </summary>
        private List<ICalculationNode> OfferJusticeDecision;

        public EntityEvent<CharacterChargeMadeEventArgs> ChargeMade { get; private set; }
        public EntityEvent<CharacterChargeRemovedEventArgs> ChargeRemoved { get; private set; }

        #region Setup and Loading

        public override void Awake() {
            CoreDom = Game.Domains.Get<CoreDom>();
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
            KinshipDom = Game.Domains.Get<KinshipDom>();
            MoralityDom = Game.Domains.Get<MoralityDom>();
            VisibilityDom = Game.Domains.Get<VisibilityDom>();
            WarDom = Game.Domains.Get<WarDom>();
            PersonalDom = Game.Domains.Get<PersonalDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();

            // Each string key follows the factor it labels, and the final mutual-approval factor
            // has no key. The factors appear to map an input range onto an output range with
            // clamping. Approval of the criminal from -1..1 becomes 1..-1, so liking the criminal
            // pushes toward refusal. Kinship from 0..0.85 becomes 0..1, so kinship 0.425 gives
            // 0.5. Mutual approval of -2, 0 or 2 with the executor gives -1, 0 or 1.
            OfferJusticeDecision = new List<ICalculationNode> {
                new DecisionFactorSum(Game,
                    new LinearMapClamp(new Heuristics.RandomBasedOnCharID("Actor"), 0, 1, -0.1f, 0.1f), "!Morality.RefuseJusticeOffer.ApprovalReason",
                    new LinearMapClamp(new AdjApprovalTo(Game, "Actor", "Criminal"), -1, 1, 1, -1), "!Morality.RefuseJusticeOffer.RuthlessReason",
                    new LinearMapClamp(new HasTrait<Honorable>(Game, "Actor"), -1, 1, -0.15f, 0.15f), "!Morality.RefuseJusticeOffer.KinshipReason",
                    new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "Criminal", false), 0, .85f, 0, 1), "!Morality.RefuseJusticeOffer.LikeYouReason",
                    new ThreePointMapClamp(new AdjSumMutualApprovals(Game, "Actor", "Executor"), -2, 0, 2, -1, 0, 1)),
                new ConstantValue(0.01f)
            };

            ChargeMade = new EntityEvent<CharacterChargeMadeEventArgs>();
            ChargeRemoved = new EntityEvent<CharacterChargeRemovedEventArgs>();
            
            // Registering here is what lets GetSuggestions be queried for the player.
            Game.Domains.Get<SuggestionGenerator>().Add(this);

            // Adds a charging-specific integrity checker to the game's checker set during setup.
            Game.IntegrityChecker.AddIntegrityChecker(new ChargingIntegrityChecker(Game));
        }

        public override void NewGameGenerated() {
            // Adds the same galaxy component for new and loaded games, so it is present whichever
            // way a game starts.
            Game.Galaxy.Add<Components.InvalidChargeRemover>();
        }

        public override void GameLoaded() {
            Game.Galaxy.Add<Components.InvalidChargeRemover>();
        }

        #endregion

        #region Interface Implementations

        /// <summary>
        /// Only charges with a nonzero IgnoreCrimeStrength count. With exactly one, the suggestion
        /// repeats the crime element |IgnoreCrimeStrength| times: a strength of -3 shows three
        /// elements, and the criminal and victim are named. With several, it lists the criminals.
        /// With none, nothing is yielded.
        /// </summary>
        public IEnumerable<IPlayerSuggestion> GetSuggestions() {
            // This is a lazy query, so Count, First, Any and Select each enumerate the house's
            // list again.
            IEnumerable<JusticeCharge> charges = Game.PlayerHouse.Get<HouseCharging>().ChargeResponsibleForList.Where(c => c.IgnoreCrimeStrength != 0);
            if (charges.Count() == 1) {
                JusticeCharge charge = charges.First();
                yield return new SimplePlayerSuggestion(Game, "icon_chargedwobligation", SuggestionGenerator.IconWarning,
                    LazyText.Get("You have an obligation (", Enumerable.Repeat(MoralRule.CrimeElement, Math.Abs(charge.IgnoreCrimeStrength)), ") to punish ", charge.Criminal, " for their crimes against ", charge.Victim),
                    charge.Criminal,
                    new SuggestedInfo<JusticePanel>(Game.PlayerCharacter),
                    new SuggestedInfo(charge.Criminal)
                );
            } else if (charges.Any()) {
                yield return new SimplePlayerSuggestion(Game, "icon_chargedwobligation", SuggestionGenerator.IconWarning,
                    LazyText.Get(new ParamedScript(Game, "You have an obligation to punish the following individuals for their crimes;" + Environment.NewLine + "{listAsList(0)}", charges.Select(c => c.Criminal))),
                    new SuggestedInfo<JusticePanel>(Game.PlayerCharacter)
                );
            }
        }

        /// <summary>
        /// Only a current character's house list is returned; anyone else gets an empty sequence
        /// rather than null.
        /// </summary>
        public IEnumerable<JusticeCharge> GetChargesResponsibleFor(Character character) {
            if (character.IsCurrent()) {
                return character.House.Get<HouseCharging>().ChargeResponsibleForList;
            }
            return Enumerable.Empty<JusticeCharge>();
        }

        /// <summary>
        /// Threshold for the absolute summed crime strength. It is 2 when the executor is the
        /// victim's master, otherwise 1, so an executor's own subjects need heavier crimes before a
        /// charge.
        /// </summary>
        public int GetMinCrimeStrengthForCharging(Character victim, Character executor) {
            if (CoreDom.Traversal.IsMaster(executor, victim)) {
                return 2;
            }
            return 1;
        }

        /// <summary>
        /// Returns 3 when the executor is the victim's master, 1 when the victim is the executor's
        /// master, and 2 otherwise.
        /// </summary>
        public int GetDeliverJusticeObligationRatio(Character victim, Character executor) {
            if (CoreDom.Traversal.IsMaster(executor, victim)) {
                return 3;
            }
            if (CoreDom.Traversal.IsMaster(victim, executor)) {
                return 1;
            }
            return 2;
        }

        /// <summary>
        /// Checks run in a fixed order. Structural failures return InvalidHide, while failures the
        /// player should see return InvalidShow and append a reason to invalidReason when one is
        /// given. For example, two crimes of strength -1 sum to -2; the absolute value 2 meets a
        /// threshold of 2, so that check passes.
        /// </summary>
        public VisibleValidity CanRequestJusticeAgainst(Character victim, Character criminal, LazyText invalidReason = null) {
            if (victim == null || criminal == null) return VisibleValidity.InvalidHide;
            if (victim == criminal) return VisibleValidity.InvalidHide;
            if (!PersonalDom.IsAdult(victim)) return VisibleValidity.InvalidHide;
            if (!criminal.IsAlive()) return VisibleValidity.InvalidHide;
            // The pooled list is disposed at the end of this block, so crimes must not be used
            // after it.
            using (PooledList<SocialDebt> crimes = MoralityDom.GetCrimesThatCanBePunished(criminal, victim)) {
                if (crimes.Count == 0) return VisibleValidity.InvalidHide;
                House responsibleHouse = GetHouseToCharge(victim, criminal);
                if (responsibleHouse == null) return VisibleValidity.InvalidHide;
                
                // The current head of the responsible house is treated as the executor for every
                // later check.
                Character executor = responsibleHouse.GetCurrentHead();

                if (!victim.IsAwareOf(executor)) {
                    if (invalidReason != null) invalidReason.Append(victim, " does not know the individual who is responsible for giving them justice for ", criminal, "'s crimes");
                    return VisibleValidity.InvalidShow;
                }

                int victimCrimeStrength = 0;
                for (int i = 0; i < crimes.Count; i++) victimCrimeStrength += crimes[i].Strength;
                if (Math.Abs(victimCrimeStrength) < GetMinCrimeStrengthForCharging(victim, executor)) {
                    if (invalidReason != null) invalidReason.Append(victim, " cannot request justice from ", executor, " because ", criminal, "'s crimes are not severe enough");
                    return VisibleValidity.InvalidShow;
                }

                int executorCrimeStrength = 0;
                // The three-argument overload filters the crimes through the executor as well. The
                // executor-side sum must meet the same threshold, otherwise the executor is
                // reported as implicated.
                using (PooledList<SocialDebt> executorCrimes = MoralityDom.GetCrimesThatCanBePunished(criminal, victim, executor)) {
                    for (int i = 0; i < executorCrimes.Count; i++) executorCrimeStrength += executorCrimes[i].Strength;
                }
                if (Math.Abs(executorCrimeStrength) < GetMinCrimeStrengthForCharging(victim, executor)) {
                    if (invalidReason != null) invalidReason.Append(victim, " cannot request justice from ", executor, " because they are implicated in ", criminal, "'s crimes");
                    return VisibleValidity.InvalidShow;
                }

                // Compares the victim's faction with the responsible house's faction, not the
                // criminal's.
                if (WarDom.AreAtWar(victim.GetFaction(), responsibleHouse.GetFaction())) {
                    if (invalidReason != null) invalidReason.Append(victim, " cannot request justice from ", responsibleHouse.GetCurrentHead(), " because of the ongoing war between ", victim.GetFaction(), " and ", responsibleHouse.GetFaction());
                    return VisibleValidity.InvalidShow;
                }

                CharacterCharging charging = victim.Get<CharacterCharging>();
                // A live charge for the same victim and criminal hides the option whichever house
                // holds it.
                if (charging.AllRelatedCharges.Any(c => c.Criminal == criminal && c.Victim == victim)) return VisibleValidity.InvalidHide;
                // Unlike the live check, the cooldown applies only to an archived charge held by
                // the same responsible house.
                if (charging.ArchivedCharges.Any(c => c.Criminal == criminal && c.Victim == victim && c.ResponsibleHouse == responsibleHouse && c.CreatedTime.Tick > Game.Galaxy.CurrentTime.Tick - TimeDom.YearsToTicks(TimeBeforeAbleToReRequestJusticeInYears))) {
                    if (invalidReason != null) invalidReason.Append(victim, " cannot request justice against ", criminal, " from ", responsibleHouse.GetCurrentHead(), " before more time passes from their previous request");
                    return VisibleValidity.InvalidShow;
                }
            }
            return VisibleValidity.Valid;
        }

        /// <summary>
        /// Executor-side counterpart of CanRequestJusticeAgainst. All three characters must be
        /// distinct, adult where checked, alive, and known to the executor. The executor must also
        /// be current and belong to the house GetHouseToCharge picks.
        /// </summary>
        public VisibleValidity CanOfferJustice(Character executor, Character victim, Character criminal, LazyText invalidReason = null) {
            if (victim == null || criminal == null || executor == null) return VisibleValidity.InvalidHide;
            if (victim == criminal || victim == executor || executor == criminal) return VisibleValidity.InvalidHide;
            if (!PersonalDom.IsAdult(victim) || !PersonalDom.IsAdult(executor)) return VisibleValidity.InvalidHide;
            if (!criminal.IsAlive() || !victim.IsAlive() || !executor.IsAlive()) return VisibleValidity.InvalidHide;
            if (!executor.IsCurrent()) return VisibleValidity.InvalidHide;
            if (!executor.IsAwareOf(victim) || !executor.IsAwareOf(criminal)) return VisibleValidity.InvalidHide;

            using (PooledList<SocialDebt> victimCrimes = MoralityDom.GetCrimesThatCanBePunished(criminal, victim)) {
                if (victimCrimes.Count == 0) return VisibleValidity.InvalidHide;
                House responsibleHouse = GetHouseToCharge(victim, criminal);
                // When no house is found this compares null with the executor's house, so the
                // option is hidden.
                if (responsibleHouse != executor.House) return VisibleValidity.InvalidHide;
                
                using (PooledList<SocialDebt> executorCrimes = MoralityDom.GetCrimesThatCanBePunished(criminal, victim, executor)) {
                    // Unlike the request path, an empty executor-filtered crime list hides the
                    // option instead of showing a reason.
                    if (executorCrimes.Count == 0) return VisibleValidity.InvalidHide;
                    CharacterCharging charging = victim.Get<CharacterCharging>();
                    if (charging.AllRelatedCharges.Any(c => c.Criminal == criminal && c.Victim == victim)) return VisibleValidity.InvalidHide;
                    // The cooldown is checked before severity here, so a recent archived charge is
                    // reported even if the crimes are also too weak.
                    if (charging.ArchivedCharges.Any(c => c.Criminal == criminal && c.Victim == victim && c.ResponsibleHouse == responsibleHouse && c.CreatedTime.Tick > Game.Galaxy.CurrentTime.Tick - TimeDom.YearsToTicks(TimeBeforeAbleToReRequestJusticeInYears))) {
                        if (invalidReason != null) invalidReason.Append(executor, " cannot offer justice to ", victim, " against ", criminal, " before more time passes");
                        return VisibleValidity.InvalidShow;
                    }

                    int victimCrimeStrength = 0;
                    for (int i = 0; i < victimCrimes.Count; i++) victimCrimeStrength += victimCrimes[i].Strength;
                    if (Math.Abs(victimCrimeStrength) < GetMinCrimeStrengthForCharging(victim, executor)) {
                        if (invalidReason != null) invalidReason.Append(executor, " cannot offer justice to ", victim, " because ", criminal, "'s crimes are not severe enough");
                        return VisibleValidity.InvalidShow;
                    }

                    int executorCrimeStrength = 0;
                    for (int i = 0; i < executorCrimes.Count; i++) executorCrimeStrength += executorCrimes[i].Strength;
                    if (Math.Abs(executorCrimeStrength) < GetMinCrimeStrengthForCharging(victim, executor)) {
                        if (invalidReason != null) invalidReason.Append(executor, " cannot offer justice to ", victim, " because they are implicated in ", criminal, "'s crimes");
                        return VisibleValidity.InvalidShow;
                    }

                    if (WarDom.AreAtWar(victim.GetFaction(), responsibleHouse.GetFaction())) {
                        if (invalidReason != null) invalidReason.Append(executor, " cannot offer justice to ", victim, " because of the ongoing war between ", victim.GetFaction(), " and ", responsibleHouse.GetFaction());
                        return VisibleValidity.InvalidShow;
                    }
                }
            }
            return VisibleValidity.Valid;
        }

        /// <summary>
        /// Cheaper check for AI use that returns a bool and gives no reason. It skips the null,
        /// adulthood, awareness and victim-side strength checks and tests only the
        /// executor-filtered strength, war, live charges and the cooldown.
        /// </summary>
        public bool CanRequestJusticeAgainstAI(Character victim, Character criminal) {
            if (!criminal.IsAlive()) {
                return false;
            }
            House responsibleHouse = GetHouseToCharge(victim, criminal);
            // A missing house and a war between the victim's faction and that house's faction both
            // reject the request.
            if (responsibleHouse == null || WarDom.AreAtWar(victim.GetFaction(), responsibleHouse.GetFaction())) {
                return false;
            }
            Character executor = responsibleHouse.GetCurrentHead();
            int executorCrimeStrength = 0;
            using (PooledList<SocialDebt> executorCrimes = MoralityDom.GetCrimesThatCanBePunished(criminal, victim, executor)) {
                for (int i = 0; i < executorCrimes.Count; i++) executorCrimeStrength += executorCrimes[i].Strength;
            }
            if (Math.Abs(executorCrimeStrength) < GetMinCrimeStrengthForCharging(victim, executor)) {
                return false;
            }
            CharacterCharging charging = victim.Get<CharacterCharging>();
            return !charging.AllRelatedCharges.Any(c => c.Criminal == criminal && c.Victim == victim) &&
                   !charging.ArchivedCharges.Any(c => c.Criminal == criminal && c.Victim == victim && c.ResponsibleHouse == responsibleHouse && c.CreatedTime.Tick > Game.Galaxy.CurrentTime.Tick - TimeDom.YearsToTicks(TimeBeforeAbleToReRequestJusticeInYears));
        }

        #endregion

        #region Methods To Manage State

        /// <summary>
        /// Precondition: GetHouseToCharge must find a house for this pair, otherwise CreateCharge
        /// returns null and charge.ResponsibleHouse is dereferenced. It records the charge, opens
        /// an event update naming victim, executor and criminal, makes the executor aware of them,
        /// and attaches an emotion toward the criminal.
        /// </summary>
        public void Charge(Character victim, Character criminal) {
            JusticeCharge charge = CreateCharge(victim, criminal);
            Character executor = charge.ResponsibleHouse.GetCurrentHead();
            if (victim.IsPlayerCharacter() || criminal.IsPlayerCharacter() || executor.IsPlayerCharacter()) {
                // The morality tutorial is ensured only when the player is one of the three
                // parties.
                Game.Domains.Get<TutorialDom>().EnsureShown<MoralityTutorial>();
            }
            // The punishable crimes are copied into a persistable list because the update stores
            // them as its Grievances parameter.
            PersistableList<SocialDebt> crimes = new PersistableList<SocialDebt>(MoralityDom.AppendCrimesThatCanBePunished(criminal, victim, executor));
            // A separate single-grievance event key is used when exactly one crime is punishable.
            EventUpdate update = Game.Events.OpenUpdate(crimes.Count == 1 ? "MoralitySys.Charging.ChargedUpdate.Single" : "MoralitySys.Charging.ChargedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(victim.Location);
            VisibilityDom visibilityDom = Game.Domains.Get<VisibilityDom>();
            visibilityDom.EnsureAwarenessOf(executor, victim);
            visibilityDom.EnsureAwarenessOf(executor, criminal);
            // This passes the executor in the victim position, so it finds the house that would
            // judge the executor's own case against the criminal. That house's heads are then made
            // known to the executor.
            House responsibleHouse = GetHouseToCharge(executor, criminal);
            if (responsibleHouse != null) {
                visibilityDom.EnsureAwarenessOf(executor, responsibleHouse.HeadList);
            }
            int ignoreCrimeStrength = Math.Abs(charge.IgnoreCrimeStrength);
            update.AddRelatedCharacter(victim, MinimumImportance.Medium, "Victim");
            update.AddRelatedCharacter(executor, MinimumImportance.High, "Executor");
            update.AddRelatedCharacter(criminal, MinimumImportance.Medium, "Criminal");
            update.ImportanceAlgorithm = UpdateImportanceAlgo.MinimumTwo;
            update.SetParameter("Grievances", crimes);
            // Emotion strength is min(1, (|IgnoreCrimeStrength| + 1) / 6). A strength of 2 gives
            // 0.5, 0 gives about 0.167, and 5 or more gives 1.
            EmotionDom.AddEventEmotion(update, "Charging.ChargedAgainstEmotion", criminal, ResponsibleParty.Solely(victim, 0.5f), Math.Min(1, (ignoreCrimeStrength + 1) / 6.0f));
            Game.Events.CloseUpdate(update);
        }
        
        /// <summary>
        /// Validates again and does nothing unless the offer is Valid. The victim decides using
        /// OfferJusticeDecision, with Criminal and Executor bound to the names its factors
        /// reference. Accepting calls Charge; refusing calls RefuseJusticeOffer with the same three
        /// characters.
        /// </summary>
        public void OfferJustice(Character executor, Character victim, Character criminal) {
            if (CanOfferJustice(executor, victim, criminal) == VisibleValidity.Valid) {
                EventUpdate update = Game.Events.OpenUpdate("Morality.Charging.OfferJusticeUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                update.SetLocation(victim.Location);
                update.AddRelatedCharacter(executor, "Executor");
                update.AddRelatedCharacter(criminal, "Criminal");
                update.AddRelatedCharacter(victim, "Victim");
                update.SetParameter("Grievances", MoralityDom.AppendCrimesThatCanBePunished(criminal, victim, executor));
                Decision decision = new Decision(victim, OfferJusticeDecision, new RefList { { "Criminal", criminal }, { "Executor", executor }});
                decision.AddChoice(new DecisionChoice(Game, "General.AcceptOffer", () => {
                    Charge(victim, criminal);
                }));
                decision.AddChoice(new DecisionChoice(Game, "General.RefuseOffer", () => {
                    RefuseJusticeOffer(executor, victim, criminal);
                }));
                Game.Events.CloseAsDecision(update, decision);
            }
        }

        #endregion

        #region Util Functions

        /// <summary>
        /// Returns null when no responsible house exists. Otherwise it makes that house's heads and
        /// the criminal and victim aware of each other, then stamps the charge with the current
        /// time. The same charge object is added to the victim, the criminal and the house, so all
        /// three see one shared instance.
        /// </summary>
        private JusticeCharge CreateCharge(Character victim, Character criminal) {
            JusticeCharge charge = null;
            House executorHouse = GetHouseToCharge(victim, criminal);
            if (executorHouse != null) {
                VisibilityDom.EnsureMutualAwareness(executorHouse.HeadList, criminal);
                VisibilityDom.EnsureMutualAwareness(executorHouse.HeadList, victim);
                charge = new JusticeCharge(Game, victim, criminal, executorHouse, Game.Galaxy.CurrentTime);
                victim.Get<CharacterCharging>().AddJusticeCharge(charge);
                criminal.Get<CharacterCharging>().AddJusticeCharge(charge);
                executorHouse.Get<HouseCharging>().AddJusticeCharge(charge);
            }
            return charge;
        }

        /// <summary>
        /// Picks the house that must judge the criminal for the victim, or null. Dead parties, or
        /// an acting victim whose own house is legally headed by the criminal, give null. A victim
        /// who is not a head is judged by their own house. For a head, the choice follows the
        /// master hierarchy, then several later checks can replace the choice or clear it.
        /// </summary>
        public House GetHouseToCharge(Character victim, Character criminal) {
            House houseToCharge = null;
            if (!victim.IsAlive() || !criminal.IsAlive()) {
                houseToCharge = null;
            } else if (victim.IsActing() && victim.House == criminal.House && criminal.House.LegalHead == criminal) {
                houseToCharge = null;
            } else {
                if (!victim.IsHead()) {
                    houseToCharge = victim.House;
                } else {
                    // With a criminal who has no master, only the victim's master's house can
                    // judge; if the victim has no master either, there is no house.
                    Character criminalMaster = CoreDom.Traversal.GetMaster(criminal);
                    if (criminalMaster == null) {
                        Character victimMaster = CoreDom.Traversal.GetMaster(victim);
                        if (victimMaster != null) {
                            houseToCharge = victimMaster.House;
                        } else {
                            houseToCharge = null;
                        }
                    } else if (CoreDom.Traversal.IsGreaterInRank(criminalMaster.House, victim.House) > 0) {
                        Character victimMaster = CoreDom.Traversal.GetMaster(victim);
                        if (victimMaster != null) {
                            houseToCharge = victimMaster.House;
                        } else {
                            houseToCharge = criminalMaster.House;
                        }
                    } else {
                        // Otherwise the report chain between victim and criminal is tried first,
                        // falling back to the criminal's master's house.
                        Character house = CoreDom.Traversal.GetReportThatIsMasterOf(victim, criminal);
                        if (house != null) {
                            houseToCharge = house.House;
                        } else {
                            houseToCharge = criminalMaster.House;
                        }
                    }
                }
                // The criminal cannot judge themselves. If the chosen house is headed by the
                // criminal and is the victim's house or its master, a kin legal head is sought
                // instead; any other criminal-headed house gives null.
                if (houseToCharge != null) {
                    if (houseToCharge.LegalHead == criminal || houseToCharge.GetActingHead() == criminal) {
                        if (houseToCharge == victim.House || CoreDom.Traversal.IsMaster(houseToCharge, victim.House)) {
                            int victimCriminalKinDist = KinshipDom.GetKinDistanceBetween(victim, criminal);
                            // Candidates are ruling kin heads of another house, no further in kin
                            // than the criminal. A ruling victim only accepts kin who are leaders
                            // where the victim is not, or archons where the victim is not. The
                            // nearest kin wins, and ties go to the earliest birth tick, that is
                            // the oldest.
                            Character newHead = KinshipDom.GetRelatedLegalHeads(victim).Where(c => c.IsRuler() && c.House != houseToCharge && (!victim.IsRuler() || (!victim.IsLeader() && c.IsLeader()) || (!victim.IsArchon() && c.IsArchon())) && KinshipDom.GetKinDistanceBetween(victim, c) <= victimCriminalKinDist)
                                .OrderBy(c => KinshipDom.GetKinDistanceBetween(victim, c)).ThenBy(c => c.BirthDate.Tick).FirstOrDefault();
                            if (newHead != null) {
                                houseToCharge = newHead.House;
                            } else {
                                houseToCharge = null;
                            }
                        } else {
                            houseToCharge = null;
                        }
                    }
                }
                if (houseToCharge != null) {
                    // A house headed, legally or acting, by the victim is never chosen to judge
                    // the victim's own case.
                    if (houseToCharge.LegalHead == victim || houseToCharge.GetActingHead() == victim) {
                        houseToCharge = null;
                    }
                }
                // A criminal who heads an independent house can only be judged by a house whose
                // sovereign's league or faction is nearby. This applies when the criminal does not
                // master the chosen house, directly or indirectly. Archon houses use league
                // proximity, others use faction proximity.
                if (houseToCharge != null && houseToCharge != criminal.House && criminal.IsHead() && CoreDom.Traversal.GetMaster(criminal.House) == null && !CoreDom.Traversal.IsDirectOrIndirectMaster(criminal.House, houseToCharge)) {
                    House sovereign = CoreDom.Traversal.GetSovereignOf(houseToCharge);
                    IProximityChecker criminalProximity;
                    if (criminal.House.IsArchon()) {
                        criminalProximity = criminal.GetLeague().Get<LeagueProximity>();
                    } else {
                        criminalProximity = criminal.GetFaction().Get<FactionProximity>();
                    }
                    bool inSameGroup;
                    if (sovereign.IsArchon()) {
                        inSameGroup = criminalProximity.IsNearbyTo(sovereign.GetLeague());
                    } else {
                        inSameGroup = criminalProximity.IsNearbyTo(sovereign.GetFaction());
                    }
                    if (!inSameGroup) {
                        houseToCharge = null;
                    }
                }
                // Any choice that would make charges circular is dropped last, after every other
                // rule has settled the house.
                if (houseToCharge != null && CheckIfChargeCreatesLoop(victim, criminal, houseToCharge)) {
                    houseToCharge = null;
                }
            }
            return houseToCharge;
        }

        /// <summary>
        /// Lets other code test an existing charge against the same loop rule that GetHouseToCharge
        /// applies to new ones.
        /// </summary>
        internal bool CheckIfChargingInLoop(JusticeCharge charge) {
            return CheckIfChargeCreatesLoop(charge.Victim, charge.Criminal, charge.ResponsibleHouse);
        }

        /// <summary>
        /// Publishes the refusal as an event and records an emotion concerning the executor,
        /// attributed to the victim at full weight. When the player is executor, the description is
        /// the key of the lowest factor from the last evaluation of the decision. That reading
        /// depends on the decision having just been evaluated for this offer.
        /// </summary>
        private void RefuseJusticeOffer(Character executor, Character victim, Character criminal) {
            EventUpdate update = Game.Events.OpenUpdate("Morality.RefuseJusticeOfferUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            update.SetLocation(victim.Location);
            update.AddRelatedCharacter(victim, MinimumImportance.Highest, "Victim");
            update.AddRelatedCharacter(executor, MinimumImportance.High, "Executor");
            update.AddRelatedCharacter(criminal, MinimumImportance.High, "Criminal");
            update.ImportanceAlgorithm = UpdateImportanceAlgo.MinimumTwo;
            if (executor.IsPlayerCharacter()) {
                update.AddDescription(((DecisionFactorSum) OfferJusticeDecision[0]).GetKeyOfLastLowestFactor());
            }
            EmotionDom.AddEventEmotion(update, "Morality.RefusedJusticeOfferEmotion", executor, ResponsibleParty.Solely(victim, 1), 1);
            Game.Events.CloseUpdate(update);
        }

        /// <summary>
        /// Only a victim who heads a house can form a loop. For each charge that house is
        /// responsible for against the same criminal, there is a loop in three cases: that charge's
        /// victim is this victim, that victim's house is the candidate house, or the same test
        /// repeated from that victim finds one. For example, if house A judges B's charge against
        /// C, then charging A's head against C before B's house loops.
        /// </summary>
        private bool CheckIfChargeCreatesLoop(Character victim, Character criminal, House houseToCharge) {
            if (victim.IsHead()) {
                foreach (JusticeCharge charge in victim.House.Get<HouseCharging>().ChargeResponsibleForList.Where(c => c.Criminal == criminal)) {
                    if (charge.Victim == victim || charge.Victim.House == houseToCharge || CheckIfChargeCreatesLoop(charge.Victim, criminal, houseToCharge)) {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion
    }
}
