/*
 * Gathers and filters a character's social debts, which are favours with positive Strength and
 * crimes with negative Strength, and sends moral acts to an outcome processor. Each Append method
 * fills a list the caller passes in, or a new PooledList when none is given. It uses a helper that
 * also adds the results of the house's other head when the character IsHead(). The Get wrappers
 * return that pooled list, which the caller is expected to dispose, as
 * GetStrengthOfFavoursThatCanBeCalledInBy does with using. AppendCrimesThatCanBePunished adds
 * victim, co-head, parental and charge-based rules on top of AppendCrimesAccountableFor. Awake
 * must run first: it resolves KinshipDom and ChargingDom, creates the processor, events and
 * utility factors, and registers text-parsing delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Text.Parsing;
using Telmetra.StarDynasties.Engine.Simulation.Punishment;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Components;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Components;
using log4net;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys;
using Telmetra.StarDynasties.Engine.Simulation.Morality.FrameForCrime;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality
{
    internal class MoralityDom : Domain
    {
        /// <summary>
        /// Key under which ParseMoralOutcome looks up the outcome object in a parsing context's
        /// ParameterDictionary.
        /// </summary>
        public const String MoralActOutcomeUpdateDictionaryKey = "MoralOutcome";
        /// <summary>
        /// Size values passed to PooledList.Get when an Append method gets no list. The first is
        /// used by both AppendCrimesThatCanBePunished overloads and the charge buffer, the next by
        /// the accountable and revenged queries, and the last by both favour queries.
        /// </summary>
        public const int MaxExpectedCrimesThatCanBePunished = 32;
        public const int MaxExpectedCrimesAccountableFor = 128;
        public const int MaxExpectedFavoursThatCanBeReturned = 64;

        private static readonly ILog Log = LogManager.GetLogger(typeof(MoralityDom));
        /// <summary>
        /// Trace output in the punishment queries is written only when this flag and
        /// Log.IsDebugEnabled are both true.
        /// </summary>
        private static readonly bool IsTraceLoggingAppendCrimesThatCanBePunished = false;

        /// <summary>
        /// These event objects are created in Awake and are null until then; nothing in this class
        /// raises them.
        /// </summary>
        public EntityEvent<SocialDebtAddedEventArgs> SocialDebtAdded
        {
            get;
            private set;
        }
        public EntityEvent<SocialDebtRemovedEventArgs> SocialDebtRemoved
        {
            get;
            private set;
        }
        public EntityEvent<SocialDebtModifiedEventArgs> SocialDebtModified
        {
            get;
            private set;
        }

        /// <summary>
        /// The utility factors are built in Awake from Game; this class only creates and exposes
        /// them.
        /// </summary>
        public GrievancesUtilityFactor GrievancesUtilityFactor
        {
            get;
            private set;
        }
        public CrimesAccountableForUtilityFactor CrimesAccountableForUtilityFactor
        {
            get;
            private set;
        }
        public MoralActUtilityFactor MoralActUtilityFactor
        {
            get;
            private set;
        }
        public OwedFavourUtilityFactor OwedFavourUtilityFactor
        {
            get;
            private set;
        }
        public OwesFavourUtilityFactor OwesFavourUtilityFactor
        {
            get;
            private set;
        }

        public FrameForCrime.FrameForCrime FrameForCrime
        {
            get;
            private set;
        }

        /// <summary>
        /// These fields are set in Awake; the punishment query dereferences KinshipDom and
        /// ChargingDom, so calling it before Awake fails on null.
        /// </summary>
        private MoralActOutcomeProcessor MoralActOutcomeProcessor;
        private KinshipDom KinshipDom;
        private ChargingDom ChargingDom;

        public override void Awake()
        {
            KinshipDom = Game.Domains.Get<KinshipDom>();
            ChargingDom = Game.Domains.Get<ChargingDom>();

            MoralActOutcomeProcessor = new MoralActOutcomeProcessor(Game);

            SocialDebtAdded = new EntityEvent<SocialDebtAddedEventArgs>();
            SocialDebtRemoved = new EntityEvent<SocialDebtRemovedEventArgs>();
            SocialDebtModified = new EntityEvent<SocialDebtModifiedEventArgs>();

            // "moralOutcome" tokens resolve through ParseMoralOutcome and "descOutcome" tokens
            // through InjectDescription; the icon tokens below return fixed MoralRule icons.
            Game.ParsingManager.AddDelegate("moralOutcome", ParseMoralOutcome);
            Game.ParsingManager.AddDelegate("descOutcome", InjectDescription);

            Game.ParsingManager.AddDelegate("crimeIcon", () => { return MoralRule.EmbeddedCrimeIcon; });
            Game.ParsingManager.AddDelegate("favourIcon", () => { return MoralRule.EmbeddedFavourIcon; });
            Game.ParsingManager.AddDelegate("thouShaltIcon", () => { return MoralRule.EmbeddedThouShaltIcon; });
            Game.ParsingManager.AddDelegate("thouShaltNotIcon", () => { return MoralRule.EmbeddedThouShaltNotIcon; });
            Game.ParsingManager.AddDelegate("balanceIcon", () => { return MoralRule.EmbeddedBalanceIcon; });

            GrievancesUtilityFactor = new GrievancesUtilityFactor(Game);
            CrimesAccountableForUtilityFactor = new CrimesAccountableForUtilityFactor(Game);
            MoralActUtilityFactor = new MoralActUtilityFactor(Game);
            OwedFavourUtilityFactor = new OwedFavourUtilityFactor(Game);
            OwesFavourUtilityFactor = new OwesFavourUtilityFactor(Game);

            FrameForCrime = new FrameForCrime.FrameForCrime(Game);

            // Game_GameStarting clears charges as the game starts, so the handler has to be
            // attached here, before that event fires.
            Game.GameStarting += Game_GameStarting;
        }

        /// <summary>
        /// When the punishment tutorial has not been shown, every charge held by every enabled
        /// house is removed without archiving, so play begins with no pending charges.
        /// </summary>
        private void Game_GameStarting(object sender, GameStartingEventArgs e)
        {
            var tutorialDom = Game.Domains.Get<Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial.TutorialDom>();

            //remove all charges if slow start
            if (!tutorialDom.WasShown<Telmetra.StarDynasties.Engine.Simulation.Punishment.PunishmentTutorial>())
            {
                Log.Debug("Removing all charges because of slow start");
                for (int i = 0; i < Game.Galaxy.HouseList.Count; i++)
                {
                    if (Game.Galaxy.HouseList[i].IsEnabled)
                    {
                        var charging = Game.Galaxy.HouseList[i].Get<HouseCharging>();
                        // Walking backward keeps the remaining indices valid if each removal drops
                        // its entry from ChargeResponsibleForList.
                        for (int j = charging.ChargeResponsibleForList.Count - 1; j >= 0; j--)
                        {
                            charging.ChargeResponsibleForList[j].RemoveInternalWithoutArchiving();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Adds favours the character performed (Actor is the character, Strength above 0), plus
        /// those of the house's other head when the actor IsHead(). Returns the same list it
        /// filled.
        /// </summary>
        public IList<SocialDebt> AppendFavoursThatCanBeCalledInBy(Character actor, IList<SocialDebt> favourList = null)
        {
            if (favourList == null)
                favourList = PooledList<SocialDebt>.Get(MaxExpectedFavoursThatCanBeReturned);
            Get_MergingResultsOfLegalAndActingIfHead(
            actor,
            (ch, bf) =>
            {

                var debtList = ch.Get<CharacterSocialDebt>().SocialDebtList;
                for (int i = 0; i < debtList.Count; i++)
                {
                    var debt = debtList[i];
                    if (debt.Actor == ch && debt.Strength > 0)
                        bf.Add(debt);
                }
            }, 
            favourList);
            return favourList;
        }

        /// <summary>
        /// Sums Strength over the favours the actor can call in whose target is owingCharacter. For
        /// example, favours of 2 and 3 owed by that character give 5, including favours the actor's
        /// co-head performed. The using block disposes the pooled list.
        /// </summary>
        public int GetStrengthOfFavoursThatCanBeCalledInBy(Character actor, Character owingCharacter)
        {
            int result = 0;
            using (var favours = GetFavoursThatCanBeCalledInBy(actor))
            {
                for (int i = 0; i < favours.Count; i++)
                {
                    if (favours[i].TargetCharacter == owingCharacter)
                    {
                        result += favours[i].Strength;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// With no list passed, the Append call takes a PooledList, so the cast yields that list;
        /// the caller owns it and must dispose it.
        /// </summary>
        public PooledList<SocialDebt> GetFavoursThatCanBeCalledInBy(Character actor)
        {
            return AppendFavoursThatCanBeCalledInBy(actor) as PooledList<SocialDebt>;
        }

        /// <summary>
        /// Mirror of the called-in query: keeps favours where the character, or the co-head, is the
        /// TargetCharacter who received the favour.
        /// </summary>
        public IList<SocialDebt> AppendFavoursWhichCanBeReturnedBy(Character actor, IList<SocialDebt> favourList = null)
        {
            if (favourList == null)
                favourList = PooledList<SocialDebt>.Get(MaxExpectedFavoursThatCanBeReturned);
            Get_MergingResultsOfLegalAndActingIfHead(
                actor,
                (ch, bf) =>
                {

                    var debtList = ch.Get<CharacterSocialDebt>().SocialDebtList;
                    for (int i = 0; i < debtList.Count; i++)
                    {
                        var debt = debtList[i];
                        if (debt.TargetCharacter == ch && debt.Strength > 0)
                            bf.Add(debt);
                    }
                },
                favourList);
            return favourList;
        }
        public PooledList<SocialDebt> GetFavoursWhichCanBeReturnedBy(Character actor)
        {
            return AppendFavoursWhichCanBeReturnedBy(actor) as PooledList<SocialDebt>;
        }

        /// <summary>
        /// Keeps debts with negative Strength that the character, or the co-head, committed as
        /// Actor.
        /// </summary>
        public IList<SocialDebt> AppendCrimesAccountableFor(Character actor, IList<SocialDebt> crimeList = null)
        {
            if (crimeList == null)
                crimeList = PooledList<SocialDebt>.Get(MaxExpectedCrimesAccountableFor);

            Get_MergingResultsOfLegalAndActingIfHead(
                actor,
                (ch, bf) =>
            {
                var debtList = ch.Get<CharacterSocialDebt>().SocialDebtList;
                for (int i = 0; i < debtList.Count; i++)
                {
                    var debt = debtList[i];
                    if (debt.Actor == ch && debt.Strength < 0)
                        bf.Add(debt);
                }
            }, crimeList);
            return crimeList;
        }

        public PooledList<SocialDebt> GetCrimesAccountableFor(Character actor)
        {
            return AppendCrimesAccountableFor(actor) as PooledList<SocialDebt>;
        }

        /// <summary>
        /// Keeps debts with negative Strength where the character, or the co-head, was the
        /// TargetCharacter.
        /// </summary>
        public IList<SocialDebt> AppendCrimesThatCanBeRevengedBy(Character actor, IList<SocialDebt> crimeList = null)
        {
            if (crimeList == null)
                crimeList = PooledList<SocialDebt>.Get(MaxExpectedCrimesAccountableFor);

            Get_MergingResultsOfLegalAndActingIfHead(
                actor,
                    (ch, bf) =>
                    {
                        var debtList = ch.Get<CharacterSocialDebt>().SocialDebtList;
                        for (int i = 0; i < debtList.Count; i++)
                        {
                            var debt = debtList[i];
                            if (debt.TargetCharacter == ch && debt.Strength < 0)
                                bf.Add(debt);
                        }
                    },
                crimeList);
            return crimeList;
        }

        public PooledList<SocialDebt> GetCrimesThatCanBeRevengedBy(Character actor)
        {
            return AppendCrimesThatCanBeRevengedBy(actor) as PooledList<SocialDebt>;
        }

        /// <summary>
        /// Builds the list of the criminal's crimes the punisher may act on. The base crimes come
        /// from AppendCrimesAccountableFor(criminal), so the criminal's co-head's crimes are
        /// included. Under every rule, the punisher must not be the crime's actor or a conspirator.
        /// </summary>
        public IList<SocialDebt> AppendCrimesThatCanBePunished(Character criminal, Character punisher, IList<SocialDebt> crimeList = null)
        {
            if (crimeList == null)
                crimeList = PooledList<SocialDebt>.Get(MaxExpectedCrimesThatCanBePunished);

            if (IsTraceLoggingAppendCrimesThatCanBePunished && Log.IsDebugEnabled)
            {
                Log.Debug("GetCrimesThatCanBePunished(criminal=" + criminal + ", punisher=" + punisher + "...");
            }

            using (var crimes = AppendCrimesAccountableFor(criminal) as PooledList<SocialDebt>)
            {
                if (IsTraceLoggingAppendCrimesThatCanBePunished && Log.IsDebugEnabled)
                {
                    Log.Debug("Crimes that criminal is accountable for = " + Environment.NewLine + crimes.ToBulletedList());
                }
                for (int i = 0; i < crimes.Count; i++)
                {
                    var debt = crimes[i];
                    // First rule: crimes done to the punisher personally.
                    if (debt.Actor != punisher && debt.TargetCharacter == punisher && !debt.IsActorOrConspirator(punisher))
                        crimeList.Add(debt);
                }
                // Second rule: a head may also punish crimes against the house's other head.
                // Contains skips crimes that are already in the list.
                if (punisher.IsHead())
                {
                    var householdHead = punisher.House.LegalHead == punisher ? HouseExtensions.GetActingHead(punisher.House) : punisher.House.LegalHead;
                    if (householdHead != null)
                    {
                        for (int i = 0; i < crimes.Count; i++)
                        {
                            var debt = crimes[i];
                            if (debt.Actor != punisher && debt.TargetCharacter == householdHead && !debt.IsActorOrConspirator(punisher) && !crimeList.Contains(debt))
                                crimeList.Add(debt);
                        }
                    }
                }
                //Added: Parent rights to punish characters.
                for (int i = 0; i < crimes.Count; i++)
                {
                    var debt = crimes[i];
                    // Third rule: crimes against a minor of the punisher's own house for whom
                    // KinshipDom.IsDescendant(punisher, victim, true) holds.
                    if (debt.Actor != punisher && !debt.TargetCharacter.IsAdult() && !debt.IsActorOrConspirator(punisher) && punisher.House == debt.TargetCharacter.House
                        && !crimeList.Contains(debt) && KinshipDom.IsDescendant(punisher, debt.TargetCharacter, true))
                    {
                        crimeList.Add(debt);
                    }
                }
            }
            if (IsTraceLoggingAppendCrimesThatCanBePunished && Log.IsDebugEnabled)
            {
                Log.Debug("Which can be punished = " + Environment.NewLine + crimeList.ToBulletedList());
            }
            // Fourth rule, applied only when the punisher IsCurrent: crimes reached through
            // charges the punisher's house holds.
            if (punisher.IsCurrent())
            {
                var criminalIsLegal = criminal.IsLegal();
                var criminalProxiesAsAct = criminal.IsActing();

                using(var victimReferredToCrimes = PooledList<SocialDebt>.Get(MaxExpectedCrimesThatCanBePunished))
                {
                    var chargeResponsibilities = punisher.House.Get<HouseCharging>().ChargeResponsibleForList;
                    for (int i = 0; i < chargeResponsibilities.Count; i++)
                    {
                        var chargeResponsibility = chargeResponsibilities[i];

                        //The victim has no interest in having itself charged as a cirminal!
                        if (chargeResponsibility.Victim != punisher)
                        {

                            // A charge matches when its criminal is this criminal. It also matches
                            // a member of the same house who is legal while the criminal is
                            // acting, or acting while the criminal is legal, so the two heads
                            // answer for each other's charges.
                            if (chargeResponsibility.Criminal == criminal
                                || (chargeResponsibility.Criminal.House == criminal.House && ((criminalProxiesAsAct && chargeResponsibility.Criminal.IsLegal()) || (criminalIsLegal && chargeResponsibility.Criminal.IsActing()))))
                            {

                                if (IsTraceLoggingAppendCrimesThatCanBePunished && Log.IsDebugEnabled)
                                {
                                    Log.Debug("Found a relevant charge (" + chargeResponsibility + ")");
                                }
                                // The charge counts only if ChargingDom still assigns this
                                // victim–criminal pair to the punisher's house; otherwise it is
                                // skipped.
                                if (ChargingDom.GetHouseToCharge(chargeResponsibility.Victim, chargeResponsibility.Criminal) == punisher.House)
                                {
                                    if (IsTraceLoggingAppendCrimesThatCanBePunished && Log.IsDebugEnabled)
                                    {
                                        Log.Debug("Confirmed charge is still valid");
                                    }

                                    // The buffer is cleared for each charge because AppendCrimes
                                    // appends to it. It is reused across charges and returned to
                                    // the pool when the using block ends.
                                    victimReferredToCrimes.Clear();
                                    chargeResponsibility.AppendCrimes(victimReferredToCrimes);

                                    for (int j = 0; j < victimReferredToCrimes.Count; j++)
                                    {
                                        var crime = victimReferredToCrimes[j];
                                        if (!crime.IsActorOrConspirator(punisher) && !crimeList.Contains(crime))
                                        {
                                            crimeList.Add(crime);
                                            if (IsTraceLoggingAppendCrimesThatCanBePunished && Log.IsDebugEnabled)
                                            {
                                                Log.Debug("Relevant crime found for " + punisher + " to punish " + criminal + " because of the charge: " + crime);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (IsTraceLoggingAppendCrimesThatCanBePunished && Log.IsDebugEnabled)
                                    {
                                        Log.Debug("Charge is no longer valid");
                                    }
                                }

                            }
                        }

                    }

                }

            }

            if (IsTraceLoggingAppendCrimesThatCanBePunished && Log.IsDebugEnabled)
            {
                Log.Debug("...GetCrimesThatCanBePunished(criminal=" + criminal + ", punisher=" + punisher);
            }
            return crimeList;
                
        }

        public PooledList<SocialDebt> GetCrimesThatCanBePunished(Character criminal, Character punisher)
        {
            return AppendCrimesThatCanBePunished(criminal, punisher, null) as PooledList<SocialDebt>;
        }

        /// <summary>
        /// Runs the two-character overload with the victim as punisher, then drops any newly added
        /// crime in which executor is actor or conspirator. Entries already in the list before the
        /// call are left alone, because filtering starts at the saved count.
        /// </summary>
        public IList<SocialDebt> AppendCrimesThatCanBePunished(Character criminal, Character victim, Character executor, IList<SocialDebt> crimeList = null)
        {
            if (crimeList == null)
                crimeList = PooledList<SocialDebt>.Get(MaxExpectedCrimesThatCanBePunished);

            if (IsTraceLoggingAppendCrimesThatCanBePunished && Log.IsDebugEnabled)
            {
                Log.Debug("GetCrimesThatCanBePunished(criminal=" + criminal + ", victim=" + victim + ", executor=" + executor + "...");
            }
            var count = crimeList.Count;
            AppendCrimesThatCanBePunished(criminal, victim, crimeList);
            for (int i = count; i < crimeList.Count; i++)
            {
                if (crimeList[i].IsActorOrConspirator(executor))
                {
                    if(IsTraceLoggingAppendCrimesThatCanBePunished && Log.IsDebugEnabled)
                    {
                        Log.Debug("Removing (" + crimeList[i] + ") as " + executor + " is actor or conspirator");
                    }
                    // Stepping i back after RemoveAt re-checks the slot the next entry shifted
                    // into. For example, with new entries at 2, 3 and 4, removing 3 moves the old
                    // 4 to index 3, which is checked next.
                    crimeList.RemoveAt(i);
                    i--;
                }
            }
            if (IsTraceLoggingAppendCrimesThatCanBePunished && Log.IsDebugEnabled)
            {
                Log.Debug("...GetCrimesThatCanBePunished(criminal=" + criminal + ", victim=" + victim + ", executor=" + executor);
            }
            return crimeList;
        }

        public PooledList<SocialDebt> GetCrimesThatCanBePunished(Character criminal, Character victim, Character executor)
        {
            return AppendCrimesThatCanBePunished(criminal, victim, executor, null) as PooledList<SocialDebt>;
        }

        /// <summary>
        /// Returns true only when the crime's target is neither the punisher nor the legal head of
        /// the punisher's house, and the punisher IsCurrent. No charge list is consulted.
        /// </summary>
        internal bool IsChargedToPunish(Character punisher, SocialDebt crime)
        {
            return crime.TargetCharacter != punisher 
                && crime.TargetCharacter != punisher.House.LegalHead
                && punisher.IsCurrent();
        }

        /// <summary>
        /// Gives every act each other act's actor as a conspirator, then every additional
        /// conspirator. moralActs is walked in nested loops, so it must yield the same acts each
        /// time it is enumerated.
        /// </summary>
        internal void GroupInConspiracy(IEnumerable<MoralAct> moralActs, params Character[] additionalConspirators)
        {
            foreach (var moralActX in moralActs)
            {
                foreach (var moralActY in moralActs)
                {
                    if (moralActX != moralActY)
                    {
                        moralActX.AddConspirator(moralActY.Actor);
                    }
                }
                for (int i = 0; i < additionalConspirators.Length; i++)
                {
                    moralActX.AddConspirator(additionalConspirators[i]);
                }
            }
        }

        /// <summary>
        /// Passes false for the flag that TriggerMoralActs sets to true, no update, and false for
        /// the last flag.
        /// </summary>
        internal IList<MoralActOutcome> GetOutcomes(IEnumerable<MoralAct> moralActs)
        {
            return MoralActOutcomeProcessor.GetOutcomes(moralActs, false, null, false);
        }
        /// <summary>
        /// The last flag is the inverse of delayReciprocalUsage, so asking for a delay passes
        /// false.
        /// </summary>
        internal IList<MoralActOutcome> TriggerMoralActs(EventUpdate update, IEnumerable<MoralAct> moralActs, bool delayReciprocalUsage = false)
        {
            return MoralActOutcomeProcessor.GetOutcomes(moralActs, true, update, !delayReciprocalUsage);
        }
        /// <summary>
        /// Conspirators are linked first, so the acts already carry each other's actors as
        /// conspirators when the processor runs.
        /// </summary>
        internal IList<MoralActOutcome> TriggerMoralActsAsConspiracy(EventUpdate update, IEnumerable<MoralAct> moralActs, bool delayReciprocalUsage = false)
        {
            GroupInConspiracy(moralActs);
            return TriggerMoralActs(update, moralActs, delayReciprocalUsage);
        }
        /// <summary>
        /// Wraps the single act in a one-item sequence.
        /// </summary>
        internal IList<MoralActOutcome> TriggerMoralAct(EventUpdate update, MoralAct moralAct, bool delayReciprocalUsage = false)
        {
            return TriggerMoralActs(update, moralAct.Yield(), delayReciprocalUsage);
        }
        
        /// <summary>
        /// Returns String.Empty when there is no parameter dictionary or no value under the key, so
        /// the token renders as empty text instead of null.
        /// </summary>
        internal object ParseMoralOutcome(ParsingContext parsingContext)
        {
            object outcomeObject = null;
            if(parsingContext.ParameterDictionary != null)
            {
                parsingContext.ParameterDictionary.TryGetValue(MoralActOutcomeUpdateDictionaryKey, out outcomeObject);
            }
            if (outcomeObject == null)
                return String.Empty;
            return outcomeObject;
        }

        /// <summary>
        /// Builds "Actor: ", then one icon per point of the absolute Strength, then the outcome's
        /// description in parentheses. A Strength of 0 shows one balance icon, and a Crime with
        /// Strength -3 shows three crime icons. Any act type other than Crime, ThouShaltNot or
        /// ThouShalt uses the favour icon.
        /// </summary>
        internal object InjectDescription(ParsingContext parsingContext, MoralActOutcome outcome)
        {
            var lazyText = parsingContext.GetLazyText();
            lazyText.Append(outcome.Actor, ": ");
            var times = Math.Abs(outcome.Strength);
            ITextElement element;
            if (times == 0)
            {
                times = 1;
                element = MoralRule.BalanceElement;
            }
            else if (outcome.ActType == MoralActType.Crime)
                element = MoralRule.CrimeElement;
            else if (outcome.ActType == MoralActType.ThouShaltNot)
                element = MoralRule.ThouShaltNotElement;
            else if (outcome.ActType == MoralActType.ThouShalt)
                element = MoralRule.ThouShaltElement;
            else element = MoralRule.FavourElement;
            for (int i = 0; i < times; i++)
                lazyText.Append(element);
            lazyText.Append(" (");
            outcome.GetDescription(lazyText);
            lazyText.Append(")");
            return lazyText;
        }
        #region Legacy

        /// <summary>
        /// Returns the character's sequence, concatenated with the other head's sequence when the
        /// character IsHead().
        /// </summary>
        private IEnumerable<SocialDebt> Get_MergingResultsOfLegalAndActingIfHead(Character character, Func<Character, IEnumerable<SocialDebt>> getDebtByChar)
        {
            var result = getDebtByChar(character);
            if (character.IsHead())
            {
                // For the legal head the partner is the acting head; for any other character that
                // IsHead() it is the legal head. A null partner adds nothing.
                var householdHead = character.House.LegalHead == character ? HouseExtensions.GetActingHead(character.House) : character.House.LegalHead;
                if (householdHead != null)
                {
                    result = result.Concat(getDebtByChar(householdHead));
                }
            }
            return result;
        }

        /// <summary>
        /// Buffered form used by all the Append queries: the callback fills the shared buffer for
        /// the character, then for the partner head.
        /// </summary>
        private void Get_MergingResultsOfLegalAndActingIfHead(Character character, Action<Character, IList<SocialDebt>> getDebtByChar, IList<SocialDebt> buffer)
        {
            getDebtByChar(character, buffer);
            if (character.IsHead())
            {
                var householdHead = character.House.LegalHead == character ? HouseExtensions.GetActingHead(character.House) : character.House.LegalHead;
                if (householdHead != null)
                {
                    getDebtByChar(householdHead, buffer);
                }
            }
        }

        #endregion
    }
}
