/*
 * A charge links a victim, a criminal and the house responsible for punishing; the house's current
 * head is the executor. Strength and the crime list are recomputed from MoralityDom on each use
 * rather than stored. The charge is held in the CharacterCharging of its victim and criminal and
 * in the house's HouseCharging. Remove drops a charge quietly, while Expire drops a timed-out one
 * and adds emotions and possibly a moral act against the executor; both go through RemoveInternal.
 * Initialize must run before any member that uses a domain, and the constructor calls it.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Charging {

    class JusticeCharge : IPersistable, IInitializable {

        [PersistableProperty]
        public Character Victim { get; private set; }
        [PersistableProperty]
        public Character Criminal { get; private set; }
        [PersistableProperty]
        public House ResponsibleHouse { get; private set; }
        [PersistableProperty]
        public WorldTime CreatedTime { get; private set; }
        /// <summary>
        /// Set on older charges by the constructor when a new charge names their executor as victim
        /// against the same criminal. Forwarded charges give zero IgnoreCrimeStrength and are
        /// removed instead of expired.
        /// </summary>
        [PersistableProperty]
        public bool HasBeenForwarded { get; private set; }

        private Game Game;
        private MoralityDom MoralityDom;
        private ChargingDom ChargingDom;
        private EmotionDom EmotionDom;
        private VisibilityDom VisibilityDom;
        private WarDom WarDom;

        #region Properties
        /// <summary>
        /// Sums the strengths of the crimes from GetCrimes and returns the absolute value, so
        /// crimes of -3 and -2 give 5; the pooled list is disposed by the using block.
        /// </summary>
        public int Strength {
            get {
                int totalStrength = 0;
                using (PooledList<SocialDebt> socialDebtList = GetCrimes()) {
                    for (int i = 0; i < socialDebtList.Count; ++i) {
                        totalStrength += socialDebtList[i].Strength;
                    }
                }
                return System.Math.Abs(totalStrength);
            }
        }
        /// <summary>
        /// Evaluated on each access, so it follows any change of head in the responsible house.
        /// </summary>
        public Character Executor {
            get {
                return ResponsibleHouse.GetCurrentHead();
            }
        }
        public int TicksToExpiry {
            get {
                // Clamped at 0. If a year is Y ticks, a charge created at tick 100 has 10 ticks
                // left at tick 90 + Y.
                return System.Math.Max(0, CreatedTime.Tick + TimeDom.YearsToTicks(CharacterCharging.ChargeExpiryInYears) - Game.Galaxy.CurrentTime.Tick);
            }
        }
        /// <summary>
        /// This is the same test PreTurnEvent uses to restart the expiry clock.
        /// </summary>
        public bool IsBlockedByWar {
            get {
                return WarDom.AreAtWar(ResponsibleHouse.GetFaction(), Criminal.GetFaction());
            }
        }
        /// <summary>
        /// Expire uses this value for the executor's importance and as the strength of the
        /// ProvideJusticeMoralRule; Error.Assert checks that it is not positive.
        /// </summary>
        public int IgnoreCrimeStrength {
            get {
                if (HasBeenForwarded) {
                    return 0;
                }

                int ignore;
                House productiveResponsibleHouse = ChargingDom.GetHouseToCharge(Executor, Criminal);
                if (productiveResponsibleHouse == null) {
                    // With no further house to charge, the whole strength counts, and -1 *
                    // Strength is divided with truncation: Strength 7 and ratio 2 give -3.
                    ignore = -1 * Strength / ChargingDom.GetDeliverJusticeObligationRatio(Victim, Executor);
                } else {
                    Character currentHead = productiveResponsibleHouse.GetCurrentHead();

                    // Otherwise the signed strengths of the punishable crimes are summed, leaving
                    // out crimes in which the next house's head is actor or conspirator, and then
                    // divided by the ratio.
                    int strengthOfCrimeThatCanBePunished = 0;
                    using (PooledList<SocialDebt> crimeList = MoralityDom.GetCrimesThatCanBePunished(Criminal, Victim)) {
                        for (int i = 0; i < crimeList.Count; ++i) {
                            if (!crimeList[i].IsActorOrConspirator(currentHead)) {
                                strengthOfCrimeThatCanBePunished += crimeList[i].Strength;
                            }
                        }
                    }

                    ignore = strengthOfCrimeThatCanBePunished / ChargingDom.GetDeliverJusticeObligationRatio(
                            Victim, Executor);
                }
                Error.Assert(ignore <= 0);
                return ignore;
            }
        }
        /// <summary>
        /// True when the crimes in which the recharge target is actor or conspirator reach the
        /// obligation ratio in absolute strength; for example, strengths -2 and -3 give 5, which
        /// reaches a ratio of 4.
        /// </summary>
        public bool IsRechargeTargetConspirator {
            get {
                House productiveResponsibleHouse = ChargingDom.GetHouseToCharge(Executor, Criminal);
                if (productiveResponsibleHouse == null) {
                    return false;
                }

                Character currentHead = productiveResponsibleHouse.GetCurrentHead();

                int strengthOfCrimeThatCanBePunished = 0;
                using (PooledList<SocialDebt> crimeList = MoralityDom.GetCrimesThatCanBePunished(Criminal, Victim)) {
                    for (int i = 0; i < crimeList.Count; ++i) {
                        if (crimeList[i].IsActorOrConspirator(currentHead)) {
                            strengthOfCrimeThatCanBePunished += System.Math.Abs(crimeList[i].Strength);
                        }
                    }
                }
                
                return strengthOfCrimeThatCanBePunished >=
                    ChargingDom.GetDeliverJusticeObligationRatio(Victim, Executor);
            }
        }
        /// <summary>
        /// The head of the house the executor would charge against the criminal, or null when there
        /// is none.
        /// </summary>
        public Character RechargeTarget {
            get {
                House productiveResponsibleHouse = ChargingDom.GetHouseToCharge(Executor, Criminal);
                if (productiveResponsibleHouse != null) {
                    return productiveResponsibleHouse.GetCurrentHead();
                }
                return null;
            }
        }

        #endregion

        #region Setup
        public JusticeCharge(Game game, Character victim, Character criminal, House responsibleHouse, WorldTime currentTime) {
            Victim = victim;
            Criminal = criminal;
            ResponsibleHouse = responsibleHouse;
            CreatedTime = currentTime;
            // Marks as forwarded every active charge against this criminal whose executor is this
            // charge's victim. The criminal's CharacterCharging must already be attached, because
            // ChargesAgainst is null before OnAttach.
            foreach (var charge in Criminal.Get<CharacterCharging>().ChargesAgainst.Where(c => c.Executor == Victim)) {
                charge.HasBeenForwarded = true;
            }

            ((IInitializable)this).Initialize(game);
        }
        #endregion

        public override string ToString() {
            return "V:{" + Victim + "},C:{" + Criminal + "},R:{" + ResponsibleHouse + "}";
        }

        #region IInitializable Members
        /// <summary>
        /// Resolves every domain reference; properties that use a domain hit a null reference until
        /// this has run.
        /// </summary>
        void IInitializable.Initialize(Game game) {
            Game = game;
            MoralityDom = Game.Domains.Get<MoralityDom>();
            ChargingDom = Game.Domains.Get<ChargingDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();
            VisibilityDom = Game.Domains.Get<VisibilityDom>();
            WarDom = Game.Domains.Get<WarDom>();
        }
        #endregion
        
        /// <summary>
        /// Delegates to MoralityDom with the current Executor, so the result changes when the
        /// house's head changes.
        /// </summary>
        public IList<SocialDebt> AppendCrimes(IList<SocialDebt> crimeList = null) {             
            return MoralityDom.AppendCrimesThatCanBePunished(Criminal, Victim, Executor, crimeList);
        }
        /// <summary>
        /// The caller owns the returned pooled list and disposes it, as Strength and
        /// ApplyNotAvengedEmotions do with using.
        /// </summary>
        public PooledList<SocialDebt> GetCrimes() {
            return AppendCrimes(null) as PooledList<SocialDebt>;
        }
        /// <summary>
        /// The checks run in order and only the first failure is appended; when invalidReason is
        /// null the text is simply skipped.
        /// </summary>
        public bool IsValid(LazyText invalidReason = null) {
            //If we're going in circles, break out
            if (ChargingDom.CheckIfChargingInLoop(this)) {
                if (invalidReason != null) {
                    invalidReason.Append("This charge is escalated such that no one is actually ultimately responsible for punishing the criminal");
                }
                return false;
            }

            //If the responsible  house has changed, that means all bets are off - the heirarchy has 
            //reformed but we're still cling to the old one
            House productiveResponsibleHouse = ChargingDom.GetHouseToCharge(Victim, Criminal);
            // Compares by reference with the house stored at creation, so any change in who should
            // execute makes the charge invalid.
            if (productiveResponsibleHouse != ResponsibleHouse) {
                if (invalidReason != null) {
                    invalidReason.Append(ResponsibleHouse + " is no longer the house responsible to execute this charge (" +
                        (productiveResponsibleHouse == null ? "NULL" : productiveResponsibleHouse.ToString()) + " is)");
                }
                return false;
            }

            //If there is no crime by the criminal against the victim that the executor can punish, this charge
            //is pointless
            if (MoralityDom.GetCrimesThatCanBePunished(Criminal, Victim, Executor).CountAndDispose(false) == 0) {
                if (invalidReason != null) {
                    invalidReason.Append("There are no crimes by " + Criminal + " against " + Victim + " that can be punished by " + Executor);
                }
                return false;
            }

            return true;
        }
        /// <summary>
        /// Archives the charge first. A removal update is reported only while an event is in
        /// progress, both characters are alive, and the strength still reaches the executor's
        /// minimum for charging; the description marks forwarded charges as Chain.
        /// </summary>
        public void Remove() {
            if (Victim.IsPlayerCharacter() || Criminal.IsPlayerCharacter() || ResponsibleHouse.IsPlayerHouse()) {
                Game.Domains.Get<TutorialDom>().EnsureShown<MoralityTutorial>();
            }
            RemoveInternal(false);
            if (Game.Events.IsEventInProgress) {
                bool oneCharacterDiedAtEndOfTurn = (!Victim.IsAlive()) || (!Criminal.IsAlive());
                if (!oneCharacterDiedAtEndOfTurn) {
                    Character executor = ResponsibleHouse.GetCurrentHead();
                    if (Strength >= ChargingDom.GetMinCrimeStrengthForCharging(Victim, executor)) {
                        EventUpdate update = Game.Events.OpenUpdate("MoralitySys.Charging.RemovedChargeUpdate",
                                ContextWhileOpen.Normal, StoryAbstraction.TightDependent);

                        //Add a description to say what kind of charge this was
                        if (HasBeenForwarded) {
                            update.AddDescription("Chain");
                        } else {
                            update.AddDescription("DiffExec");
                        }
                        
                        update.SetLocation(executor.Location);
                        update.AddRelatedCharacter(executor, MinimumImportance.Highest, "Executor");
                        update.AddRelatedCharacter(Victim, MinimumImportance.Highest, "Victim");
                        update.AddRelatedCharacter(Criminal, MinimumImportance.Highest, "Criminal");
                        Game.Events.CloseUpdate(update);
                    }
                }
            }
        }
        /// <summary>
        /// Unlike Remove, this runs whether or not an event is in progress; only a charge whose
        /// strength reaches the executor's minimum produces an update.
        /// </summary>
        public void Expire() {
            if (Victim.IsPlayerCharacter() || Criminal.IsPlayerCharacter() || ResponsibleHouse.IsPlayerHouse()) {
                Game.Domains.Get<TutorialDom>().EnsureShown<MoralityTutorial>();
            }
            RemoveInternal(true);
            Character executor = ResponsibleHouse.GetCurrentHead();
            if (Strength >= ChargingDom.GetMinCrimeStrengthForCharging(Victim, executor)) {
                int ignore = IgnoreCrimeStrength;
                // The list is handed to the update as the Grievances parameter, so it is a
                // persistable list and is not disposed here.
                PersistableList<SocialDebt> crimeList = new PersistableList<SocialDebt>();
                MoralityDom.AppendCrimesThatCanBePunished(Criminal, Victim, Executor, crimeList);
                EventUpdate update = Game.Events.OpenUpdate(
                        crimeList.Count == 1 ? "MoralitySys.Charging.ExpiredChargeUpdate.Single" : "MoralitySys.Charging.ExpiredChargeUpdate",
                        ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                update.SetLocation(Victim.Location);

                // A zero ignore, such as for a forwarded charge, gives the executor PlayerOnly
                // importance.
                update.AddRelatedCharacter(executor,
                        ignore == 0 ? MinimumImportance.PlayerOnly :
                        ignore >= 4 ? MinimumImportance.Lowest : MinimumImportance.Low, "Executor");
                update.AddRelatedCharacter(Victim, MinimumImportance.Highest, "Victim");
                update.AddRelatedCharacter(Criminal, MinimumImportance.Highest, "Criminal");
                update.SetParameter("Grievances", crimeList);

                // The victim (with the cascade to related house charges) and the criminal get
                // emotions, and the executor is held solely responsible in each case.
                ApplyNotAvengedEmotions(update, Victim, executor);
                EmotionDom.AddEventEmotion(update, "MoralitySys.Charging.NotPunishedEmotion",
                        Criminal, ResponsibleParty.Solely(executor, 1.0f), 1.0f);

                // A nonzero ignore turns the expiry into a crime by the executor against the
                // victim, with the criminal as conspirator; for example, an ignore of -3 gives a
                // ProvideJusticeMoralRule of strength -3.
                if (ignore != 0) {
                    MoralAct moralAct = new MoralAct(Game, "Morality.Charging.NotAvengedCrime",
                            MoralActType.Crime, executor, Victim);
                    moralAct.AddConspirator(Criminal);
                    moralAct.AddMoralRule(new MoralRule(Game, "Morality.Charging.ProvideJusticeMoralRule", ignore));
                    MoralityDom.TriggerMoralAct(update, moralAct, false);
                }

                Game.Events.CloseUpdate(update);
            }
        }
        /// <summary>
        /// Restarts the one-year expiry window from the current time.
        /// </summary>
        public void ResetCreatedTime() {
            CreatedTime = Game.Galaxy.CurrentTime;
        }

        /// <summary>
        /// For a current victim, this first recurses into each charge the victim's house is
        /// responsible for against the same criminal, so the victims of those charges also get the
        /// emotion.
        /// </summary>
        private void ApplyNotAvengedEmotions(EventUpdate update, Character victim, Character executor) {
            if (victim.IsCurrent()) {
                //If the victim is the head of their house, don't just add an emotion to them (and not their followers),
                //because the follower's will get a freeloaded version of this emotion. What you really have to do is
                //cascade through the actual grievance list of this house and create other Justice Charges on the victim's
                //followers' behalves. The idea is that if a vizier kills a few people, and the head commands, the head's
                //state of mind has been changed by this.
                House house = victim.House;

                // Get all charges that are responsibly by the victim's house,
                // but only the ones that relate to the crime we are processing of course
                foreach (JusticeCharge charge in house.Get<HouseCharging>().ChargeResponsibleForList.Where(c => c.Criminal == Criminal)) {
                    ApplyNotAvengedEmotions(update, charge.Victim, executor);
                }
            }

            VisibilityDom.EnsureAwarenessOf(victim, executor);
            bool hasBeenHarmedBefore = false;
            using (PooledList<SocialDebt> crimeList = GetCrimes()) {
                for (int i = 0; i < crimeList.Count; ++i) {
                    if (crimeList[i].TargetCharacter == victim) {
                        hasBeenHarmedBefore = true;
                        break;
                    }
                }
            }

            // The weight is 1.0 when one of this charge's crimes targets the given victim directly
            // and 0.5 otherwise; for victims reached through the cascade, it still checks this
            // charge's crimes.
            EmotionDom.AddEventEmotion(update, "MoralitySys.Charging.NotAvengedEmotion", victim,
                    ResponsibleParty.Solely(executor, 1.0f), hasBeenHarmedBefore ? 1.0f : 0.5f);
        }
        /// <summary>
        /// Archives the charge on both characters and then removes it from the house. When victim
        /// and criminal are the same character, the second archive finds nothing active and does
        /// nothing.
        /// </summary>
        private void RemoveInternal(bool isExpiry) {
            Victim.Get<CharacterCharging>().ArchiveJusticeCharge(this, isExpiry);
            Criminal.Get<CharacterCharging>().ArchiveJusticeCharge(this, isExpiry);
            ResponsibleHouse.Get<HouseCharging>().RemoveJusticeCharge(this);
        }
        /// <summary>
        /// Drops the charge from the character and house lists without archiving it.
        /// </summary>
        public void RemoveInternalWithoutArchiving() {
            // Each character component still publishes ChargeRemoved, with isExpiry false.
            Victim.Get<CharacterCharging>().RemoveJusticeCharge(this);
            Criminal.Get<CharacterCharging>().RemoveJusticeCharge(this);
            ResponsibleHouse.Get<HouseCharging>().RemoveJusticeCharge(this);
        }

        #region Logging

        private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(JusticeCharge));

        #endregion
    }
}
