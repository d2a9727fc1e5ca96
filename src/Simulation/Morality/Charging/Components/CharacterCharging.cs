/*
 * Tracks, for one character, the justice charges in which it is victim or criminal. Active charges
 * are split into read-only views of charges made and charges against, and removed charges can be
 * kept in an archive. JusticeCharge calls ArchiveJusticeCharge or RemoveJusticeCharge on both its
 * victim's and its criminal's component, and each public change publishes a ChargingDom event.
 * Before each turn, charges this character made are checked: invalid ones are removed, war-blocked
 * ones have their clock restarted, and old ones the executor is not also pursuing expire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Components {

    [AttachOnCreate(typeof(Character), false)]
    [After(typeof(CharacterDiedEvent))]
    class CharacterCharging : CharacterComponent, IPersistable, IPreTurnEventHandler,
            ISimulationTriggerHandler, IIdentifiesIfEnabled {

        /// <summary>
        /// Expiry window, shared with JusticeCharge.TicksToExpiry; a charge older than one year of
        /// ticks becomes a candidate for expiry in PreTurnEvent.
        /// </summary>
        public const float ChargeExpiryInYears = 1f;

        /// <summary>
        /// Resolved from Game.Domains in OnAttach, so they are null until the component is
        /// attached.
        /// </summary>
        private ChargingDom ChargingDom;
        private MoralityDom MoralityDom;
        private EmotionDom EmotionDom;
        private WarDom WarDom;
        private CoreDom CoreDom;

        /// <summary>
        /// Active charges involving this character. OnAttach rebuilds ChargesMade and
        /// ChargesAgainst from this list, so it must be filled before OnAttach runs; Add and Remove
        /// keep all three lists in step afterwards.
        /// </summary>
        private List<JusticeCharge> JusticeChargeList = new List<JusticeCharge>();
        /// <summary>
        /// Charges moved here by ArchiveJusticeCharge; nothing in this class removes entries, and
        /// OnDisable leaves the archive untouched.
        /// </summary>
        private List<JusticeCharge> ArchivedJusticeChargeList = new List<JusticeCharge>();

        #region ChargeList
        [PersistableProperty]
        public IEnumerable<JusticeCharge> AllRelatedCharges {
            get { return JusticeChargeList; }
            private set { JusticeChargeList = new List<JusticeCharge>(value); }
        }
        [PersistableProperty]
        public IEnumerable<JusticeCharge> ArchivedCharges {
            get { return ArchivedJusticeChargeList; }
            private set { ArchivedJusticeChargeList = new List<JusticeCharge>(value); }
        }
        #endregion

        #region ChargesMade (IList<JusticeCharge>)
        private List<JusticeCharge> _ChargesMadeList = new List<JusticeCharge>();
        /// <summary>
        /// Read-only wrapper over _ChargesMadeList holding active charges whose Victim is this
        /// character; it stays null until OnAttach assigns it.
        /// </summary>
        public IList<JusticeCharge> ChargesMade { get; private set; }
        #endregion

        #region ChargesAgainst (IList<JusticeCharge>)
        private List<JusticeCharge> _ChargesAgainstList = new List<JusticeCharge>();
        /// <summary>
        /// Holds active charges whose Criminal is this character; a charge where the character is
        /// both victim and criminal appears in both views.
        /// </summary>
        public IList<JusticeCharge> ChargesAgainst { get; private set; }
        #endregion

        #region AllChargesMade (IEnumerable<JusticeCharge>)
        public IEnumerable<JusticeCharge> AllChargesMade {
            get {
                // Unlike ChargesMade, this also includes archived charges.
                return JusticeChargeList.Concat(ArchivedJusticeChargeList).Where(c => c.Victim == Character);
            }
        }
        #endregion

        /// <summary>
        /// Per crime, then per punisher, the total strength of implicit-grievance punishment
        /// already delivered; PunishImplicitCrime adds to it and GetUnpunishedImplicitCrime reads
        /// it.
        /// </summary>
        [PersistableField]
        private PersistableDictionary<SocialDebt, PersistableDictionary<Character, int>> ImplicitGrievanceRepayments =
                new PersistableDictionary<SocialDebt, PersistableDictionary<Character, int>>();

        #region OnAttach and OnDisable
        public override void OnAttach() {
            for (int i = 0; i < JusticeChargeList.Count; i++) {
                if (JusticeChargeList[i].Victim == Character) {
                    _ChargesMadeList.Add(JusticeChargeList[i]);
                }
                if (JusticeChargeList[i].Criminal == Character) {
                    _ChargesAgainstList.Add(JusticeChargeList[i]);
                }
            }
            ChargesMade = _ChargesMadeList.AsReadOnly();
            ChargesAgainst = _ChargesAgainstList.AsReadOnly();

            ChargingDom = Game.Domains.Get<ChargingDom>();
            MoralityDom = Game.Domains.Get<MoralityDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();
            WarDom = Game.Domains.Get<WarDom>();
            CoreDom = Game.Domains.Get<CoreDom>();
        }

        public override void OnDisable() {
            // Always takes index 0 because Remove shrinks the list; charges dropped here are
            // neither archived nor announced.
            while (JusticeChargeList.Count > 0) {
                Remove(JusticeChargeList[0]);
            }
            ImplicitGrievanceRepayments.Clear();
        }
        #endregion

        #region Events handers: PreTurnEvent
        /// <summary>
        /// Charges are collected first and handled after the loop, because Remove and Expire
        /// archive the charge on this component and would change ChargesMade while it is being
        /// enumerated.
        /// </summary>
        public void PreTurnEvent() {
            List<JusticeCharge> invalidChargeList = null;
            List<JusticeCharge> expiredChargeList = null;
            foreach (JusticeCharge charge in ChargesMade) {
                if (!charge.IsValid()) {
                    Log.Warn("Invalid charge caught by pre-turn check instead of InvalidChargeRemover");
                    if (invalidChargeList == null) {
                        invalidChargeList = new List<JusticeCharge>();
                    }
                    invalidChargeList.Add(charge);
                } else if (WarDom.AreAtWar(charge.ResponsibleHouse.GetFaction(), charge.Criminal.GetFaction())) {
                    // While the responsible house's faction is at war with the criminal's, the
                    // clock restarts every turn, so the charge cannot expire during the war.
                    charge.ResetCreatedTime();
                } else if ((charge.CreatedTime.Tick < (Game.Galaxy.CurrentTime.Tick - TimeDom.YearsToTicks(ChargeExpiryInYears))) &&
                        (!charge.ResponsibleHouse.GetCurrentHead().Get<CharacterCharging>().ChargesMade.Any(c => c.Criminal == charge.Criminal))) {
                    // An old charge is dropped only if the executor has no charge of its own
                    // against the same criminal; a forwarded one is removed rather than expired,
                    // so it raises no expiry update.
                    if (charge.HasBeenForwarded) {
                        if (invalidChargeList == null) {
                            invalidChargeList = new List<JusticeCharge>();
                        }
                        invalidChargeList.Add(charge);
                    } else {
                        if (expiredChargeList == null) {
                            expiredChargeList = new List<JusticeCharge>();
                        }
                        expiredChargeList.Add(charge);
                    }
                }
            }
            HandleRemovedAndExpiredCharges(invalidChargeList, expiredChargeList);
        }
        #endregion

        #region Implicit grievance related
        public int GetUnpunishedImplicitCrime(SocialDebt crime, Character punisher) {
            // Returns 0 unless this character's house is the one the punisher would charge for the
            // crime's actor and this character is current.
            if ((ChargingDom.GetHouseToCharge(punisher, crime.Actor) != Character.House) || (!Character.IsCurrent())) {
                return 0;
            }
            int strengthPunished = 0;
            PersistableDictionary<Character, int> byCharacter;
            if (ImplicitGrievanceRepayments.TryGetValue(crime, out byCharacter) && (byCharacter != null))
                byCharacter.TryGetValue(punisher, out strengthPunished);
            // Integer division truncates toward zero and Min caps the result at 0. For example,
            // Strength -7 with ratio 2 and 1 already punished gives -3 + 1 = -2; with 4 already
            // punished the sum is 1, so 0 is returned.
            return Math.Min(0, (crime.Strength / ChargingDom.GetDeliverJusticeObligationRatio(punisher, Character)) + strengthPunished);
        }

        /// <summary>
        /// Accumulates per punisher: two calls for the same crime and punisher with strengths 2 and
        /// 3 store 5.
        /// </summary>
        public void PunishImplicitCrime(SocialDebt crime, Character punisher, int strength) {
            PersistableDictionary<Character, int> byCharacter;
            if (!ImplicitGrievanceRepayments.TryGetValue(crime, out byCharacter)) {
                byCharacter = new PersistableDictionary<Character, int>();
                ImplicitGrievanceRepayments[crime] = byCharacter;
            }
            int existingStrength = 0;
            byCharacter.TryGetValue(punisher, out existingStrength);
            byCharacter[punisher] = existingStrength + strength;
        }
        #endregion

        #region Adding/removing charges
        /// <summary>
        /// ChargeMade is published only after the charge is in the lists; the event args taken from
        /// Get are disposed once publishing returns.
        /// </summary>
        public void AddJusticeCharge(JusticeCharge charge) {
            Add(charge);
            using (CharacterChargeMadeEventArgs eventArgs = CharacterChargeMadeEventArgs.Get(Character, charge)) {
                ChargingDom.ChargeMade.Publish(eventArgs);
            }
        }
        public void ArchiveJusticeCharge(JusticeCharge charge, bool isExpiry) {
            // Only a charge that was still active is archived and announced, so a second call for
            // the same charge does nothing.
            if (Remove(charge)) {
                ArchivedJusticeChargeList.Add(charge);
                using (CharacterChargeRemovedEventArgs eventArgs = CharacterChargeRemovedEventArgs.Get(Character, charge, isExpiry)) {
                    ChargingDom.ChargeRemoved.Publish(eventArgs);
                }
            }
        }
        /// <summary>
        /// Same as ArchiveJusticeCharge, except that the charge is dropped rather than archived and
        /// the event always reports isExpiry false.
        /// </summary>
        public void RemoveJusticeCharge(JusticeCharge charge) {
            if (Remove(charge)) {
                using (CharacterChargeRemovedEventArgs eventArgs = CharacterChargeRemovedEventArgs.Get(Character, charge, false)) {
                    ChargingDom.ChargeRemoved.Publish(eventArgs);
                }
            }
        }
        #endregion

        #region Private
        /// <summary>
        /// Both JusticeCharge.Remove and Expire take the charge out of this component through
        /// RemoveInternal; removals run before expiries.
        /// </summary>
        private void HandleRemovedAndExpiredCharges(List<JusticeCharge> removedChargeList, List<JusticeCharge> expiredChargeList) {
            if (removedChargeList != null) {
                foreach (JusticeCharge charge in removedChargeList) {
                    charge.Remove();
                }
            }
            if (expiredChargeList != null) {
                foreach (JusticeCharge charge in expiredChargeList) {
                    charge.Expire();
                }
            }
        }

        private void Add(JusticeCharge charge) {
            JusticeChargeList.Add(charge);
            if (charge.Victim == Character) {
                _ChargesMadeList.Add(charge);
            }
            if (charge.Criminal == Character) {
                _ChargesAgainstList.Add(charge);
            }
        }
        /// <summary>
        /// The return value reflects only the main list, which is what ArchiveJusticeCharge and
        /// RemoveJusticeCharge use to decide whether to act.
        /// </summary>
        private bool Remove(JusticeCharge charge) {
            _ChargesMadeList.Remove(charge);
            _ChargesAgainstList.Remove(charge);
            return JusticeChargeList.Remove(charge);
        }
        #endregion

        #region Logging

        private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(CharacterCharging));

        #endregion
    }
}
