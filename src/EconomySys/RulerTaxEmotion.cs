/*
 * Tracks how rulers feel about the tax level imposed on them. A galaxy-wide manager subscribes to
 * the core domain's edge-change events for heads, leaders, ruling houses, system factions,
 * capitals, leagues and master factions. Each handler picks the rulers the change can affect: one
 * character, a house's heads, a faction's rulers or every ruler in a league. It then reconciles
 * each of them. Reconciliation keeps a ruler's emotion aimed at whoever currently taxes them. That
 * is their faction leader, or the current archon for a leader of a non-sovereign faction. An
 * emotion's intensity follows the relevant tax level while its stored taxer still matches;
 * otherwise it drops to zero and finishes once its approval is spent.
 */
namespace Telmetra.StarDynasties.Engine.EconomySys
{
    using Data.Entities;
    using Diagnostics;
    using DomainComponentModel;
    using Memory.Collections;
    using Persistence;
    using Simulation.Core;
    using Simulation.Core.Events;
    using Text;
    using Utility;

    /// <summary>
    /// Manages the <see cref="RulerTaxEmotion"/> for rulers.
    /// </summary>
    [AttachOnCreate(typeof(Galaxy), false)]
    internal class RulerTaxEmotionManager : Component, IIntegrityChecker,
        IEntityEventSubscriber<LegalHeadChangedEventArgs>,
        IEntityEventSubscriber<ActingHeadChangedEventArgs>,
        IEntityEventSubscriber<LegalLeaderChangedEventArgs>,
        IEntityEventSubscriber<ActingLeaderChangedEventArgs>,
        IEntityEventSubscriber<RulingHouseChangedEventArgs>,
        IEntityEventSubscriber<SystemFactionChangedEventArgs>,
        IEntityEventSubscriber<FactionCapitalChangedEventArgs>,
        IEntityEventSubscriber<FactionLeagueChangedEventArgs>,
        IEntityEventSubscriber<MasterFactionChangedEventArgs>
    {
        /// <summary>
        /// Both domains are resolved once in OnAttach and used by OnStart and every handler.
        /// </summary>
        private EmotionDom Emotion;
        private CoreDom CoreDom;

        public override void OnAttach()
        {
            this.Emotion = this.Game.Domains.Get<EmotionDom>();
            this.CoreDom = this.Game.Domains.Get<CoreDom>();
        }

        public override void OnStart()
        {
            // Subscribes once to galaxy-wide edge-change events rather than per entity, so this
            // single component sees every head, leader, membership and capital change.
            this.CoreDom.EdgeChanges.LegalHeadChangedEvent.Subscribe(this);
            this.CoreDom.EdgeChanges.ActingHeadChangedEvent.Subscribe(this);
            this.CoreDom.EdgeChanges.RulingHouseChangedEvent.Subscribe(this);
            this.CoreDom.EdgeChanges.SystemFactionChangedEvent.Subscribe(this);
            this.CoreDom.EdgeChanges.FactionCapitalChangedEvent.Subscribe(this);
            this.CoreDom.EdgeChanges.FactionLeagueChangedEvent.Subscribe(this);
            this.CoreDom.EdgeChanges.MasterFactionChangedEvent.Subscribe(this);
            this.CoreDom.EdgeChanges.LegalLeaderChangedEvent.Subscribe(this);
            this.CoreDom.EdgeChanges.ActingLeaderChangedEvent.Subscribe(this);

            // Initial pass: each ruling house has its legal and acting heads reconciled;
            // non-ruling houses are skipped.
            for (int i = 0; i < this.Game.Galaxy.HouseList.Count; i++)
            {
                if (this.Game.Galaxy.HouseList[i].IsRuling())
                {
                    this.EnsureCorrect(this.Game.Galaxy.HouseList[i]);
                }
            }
        }

        /// <summary>
        /// Visits the current ruler of each star system and checks every active RulerTaxEmotion
        /// with non-zero intensity on that ruler.
        /// </summary>
        public void IntegrityCheck(IntegrityReport report)
        {
            // Only ever one non-zero ruler tax emotions for any character, 
            // and it must be directed at the correct character.
            foreach (StarSystem system in this.Game.Galaxy.AllStarSystemList)
            {
                Character ruler = system.GetCurrentRuler();

                if (ruler != null)
                {
                    int nonZeroCount = 0;
                    foreach (InternalEmotion emotion in ruler.Get<Simulation.Emotion.CharacterEmotion>().ActiveEmotionList)
                    {
                        RulerTaxEmotion rulerTaxEmotion = emotion as RulerTaxEmotion;

                        if (rulerTaxEmotion != null && rulerTaxEmotion.Intensity != 0)
                        {
                            nonZeroCount++;

                            // The expected target is recomputed per emotion; for example, a leader
                            // of a master faction gets null here, so any non-zero emotion naming a
                            // character is reported as misdirected.
                            Character taxingCharacter = RulerTaxEmotion.GetBlamedCharacter(ruler);

                            if (ruler.IsArchon())
                            {
                                report.AddFailure(ruler.ToString() + " is experiencing a non-zero ruler tax emotion but they are an archon");
                            }

                            if (rulerTaxEmotion.CurrentLeader != taxingCharacter)
                            {
                                report.AddFailure(ruler.ToString() + " is experiencing a non-zero ruler tax emotion directed at the wrong character ("
                                    + (rulerTaxEmotion.CurrentLeader == null ? "NULL" : rulerTaxEmotion.CurrentLeader.ToString()) + ", instead of "
                                    + (taxingCharacter == null ? "NULL" : taxingCharacter.ToString()) + ")");
                            }

                            // The duplicate failure is added once for the second non-zero emotion
                            // and again for each further one.
                            if (nonZeroCount > 1)
                            {
                                report.AddFailure(ruler.ToString() + " is experiencing multiple non-zero ruler tax emotions");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Routes by the new legal head's role: an archon's change reconciles every faction in the
        /// league, another leader's change that leader's faction, and anyone else only themselves.
        /// A null new head triggers nothing.
        /// </summary>
        public void HandleEvent(Entity entity, LegalHeadChangedEventArgs eventArgs)
        {
            if (eventArgs.NewLegalHead != null)
            {
                if (eventArgs.NewLegalHead.IsLeader())
                {
                    if (eventArgs.NewLegalHead.IsArchon())
                    {
                        this.EnsureCorrect(eventArgs.NewLegalHead.GetLeague());
                    }
                    else
                    {
                        this.EnsureCorrect(eventArgs.NewLegalHead.GetFaction());
                    }
                }
                else
                {
                    this.EnsureCorrect(eventArgs.NewLegalHead);
                }
            }
        }

        /// <summary>
        /// Same routing as for legal heads, but decided from the house: an archon house reconciles
        /// its league, another leading house its faction, and any other house both of its heads.
        /// </summary>
        public void HandleEvent(Entity entity, ActingHeadChangedEventArgs eventArgs)
        {
            if (eventArgs.House.IsLeading())
            {
                if (eventArgs.House.IsArchon())
                {
                    this.EnsureCorrect(eventArgs.House.GetLeague());
                }
                else
                {
                    this.EnsureCorrect(eventArgs.House.GetFaction());
                }
            }
            else
            {
                this.EnsureCorrect(eventArgs.House);
            }
        }

        /// <summary>
        /// Master-faction leader changes reconcile the whole league; other leader changes reconcile
        /// only that faction's rulers, whom GetBlamedCharacter blames on that faction's leader.
        /// </summary>
        public void HandleEvent(Entity entity, LegalLeaderChangedEventArgs eventArgs)
        {
            if (eventArgs.Faction.IsMasterFaction())
            {
                this.EnsureCorrect(eventArgs.Faction.GetLeague());
            }
            else
            {
                this.EnsureCorrect(eventArgs.Faction);
            }
        }

        public void HandleEvent(Entity entity, ActingLeaderChangedEventArgs eventArgs)
        {
            if (eventArgs.Faction.IsMasterFaction())
            {
                this.EnsureCorrect(eventArgs.Faction.GetLeague());
            }
            else
            {
                this.EnsureCorrect(eventArgs.Faction);
            }
        }

        /// <summary>
        /// The previous ruling house is reconciled as well, so its heads' existing emotions are
        /// re-evaluated against their new standing.
        /// </summary>
        public void HandleEvent(Entity entity, RulingHouseChangedEventArgs eventArgs)
        {
            if (eventArgs.PrevRulingHouse != null)
            {
                this.EnsureCorrect(eventArgs.PrevRulingHouse);
            }

            if (eventArgs.NewRulingHouse != null)
            {
                if (eventArgs.NewRulingHouse.IsLeading())
                {
                    if (eventArgs.NewRulingHouse.IsArchon())
                    {
                        this.EnsureCorrect(eventArgs.NewRulingHouse.GetLeague());
                    }
                    else
                    {
                        this.EnsureCorrect(eventArgs.NewRulingHouse.GetFaction());
                    }
                }
                else
                {
                    this.EnsureCorrect(eventArgs.NewRulingHouse);
                }
            }
        }

        /// <summary>
        /// Only the system's ruling house is reconciled; a system without a ruling house triggers
        /// nothing.
        /// </summary>
        public void HandleEvent(Entity entity, SystemFactionChangedEventArgs eventArgs)
        {
            House ruler = eventArgs.StarSystem.RulingHouse;

            if (ruler != null)
            {
                this.EnsureCorrect(ruler);
            }
        }

        /// <summary>
        /// Capital changes route like leader changes: a master faction reconciles its whole league,
        /// any other faction only its own rulers.
        /// </summary>
        public void HandleEvent(Entity entity, FactionCapitalChangedEventArgs eventArgs)
        {
            if (eventArgs.Faction.IsMasterFaction())
            {
                this.EnsureCorrect(eventArgs.Faction.League);
            }
            else
            {
                this.EnsureCorrect(eventArgs.Faction);
            }
        }

        /// <summary>
        /// Only the faction's leading house is reconciled; EnsureCorrect(House) accepts a null
        /// house and then does nothing.
        /// </summary>
        public void HandleEvent(Entity entity, FactionLeagueChangedEventArgs eventArgs)
        {
            this.EnsureCorrect(eventArgs.Faction.GetLeadingHouse());
        }

        public void HandleEvent(Entity entity, MasterFactionChangedEventArgs eventArgs)
        {
            this.EnsureCorrect(eventArgs.League);
        }

        /// <summary>
        /// Reconciles every ruler of every faction in the league; each faction's pooled ruler list
        /// is disposed by its using block before the next is fetched.
        /// </summary>
        public void EnsureCorrect(League league)
        {
            for (int j = 0; j < league.FactionList.Count; j++)
            {
                using (PooledList<Character> rulers = league.FactionList[j].GetRulers())
                {
                    for (int i = 0; i < rulers.Count; i++)
                    {
                        this.EnsureCorrect(rulers[i]);
                    }
                }
            }
        }

        public void EnsureCorrect(Faction faction)
        {
            using (PooledList<Character> rulers = faction.GetRulers())
            {
                for (int i = 0; i < rulers.Count; i++)
                {
                    this.EnsureCorrect(rulers[i]);
                }
            }
        }

        /// <summary>
        /// Reconciles the legal head and the acting head; either may be null and is then skipped.
        /// </summary>
        public void EnsureCorrect(House house)
        {
            if (house != null)
            {
                if (house.LegalHead != null)
                {
                    this.EnsureCorrect(house.LegalHead);
                }

                Character actingHead = house.GetActingHead();

                if (actingHead != null)
                {
                    this.EnsureCorrect(actingHead);
                }
            }
        }

        /// <summary>
        /// Decides whom a character should blame. For a non-ruler, every emotion is updated, which
        /// zeroes it and may finish it. A leader of a sovereign faction gets no target, so its
        /// existing emotions are only updated. A leader of a non-sovereign faction is aimed at that
        /// faction's current archon. Any other ruler is aimed at their faction's current leader.
        /// </summary>
        public void EnsureCorrect(Character possibleRuler)
        {
            if (possibleRuler.IsRuler())
            {
                if (possibleRuler.IsLeader())
                {
                    Faction faction = possibleRuler.GetFaction();

                    if (faction.IsSovereign())
                    {
                        foreach (RulerTaxEmotion emotion in this.Emotion.GetEmotions<RulerTaxEmotion>(possibleRuler))
                        {
                            emotion.UpdateStateExceptional();
                        }
                    }
                    else
                    {
                        Character archon = faction.GetCurrentArchon();
                        this.EnsureDirectedAt(possibleRuler, archon);
                    }
                }
                else    // Regular faction ruler.
                {
                    Character leader = possibleRuler.GetFaction().GetCurrentLeader();
                    this.EnsureDirectedAt(possibleRuler, leader);
                }
            }
            else
            {
                foreach (RulerTaxEmotion emotion in this.Emotion.GetEmotions<RulerTaxEmotion>(possibleRuler))
                {
                    emotion.UpdateStateExceptional();
                }
            }
        }

        /// <summary>
        /// Updates every existing emotion, which zeroes those whose stored leader is no longer the
        /// blamed character. A new emotion is added only if none already names taxingCharacter. A
        /// null taxing character adds nothing, so only the updates happen.
        /// </summary>
        private void EnsureDirectedAt(Character possibleRuler, Character taxingCharacter)
        {
            bool foundConsistent = false;

            foreach (RulerTaxEmotion emotion in this.Emotion.GetEmotions<RulerTaxEmotion>(possibleRuler))
            {
                foundConsistent |= emotion.CurrentLeader == taxingCharacter;
                emotion.UpdateStateExceptional();
            }

            if (taxingCharacter != null && !foundConsistent)
            {
                this.Emotion.AddEmotion(new RulerTaxEmotion(
                    game: this.Game,
                    effectedCharacter: possibleRuler,
                    taxingCharacter: taxingCharacter));
            }
        }
    }

    /// <summary>
    /// Raising the taxes of a ruler's faction angers the ruler.
    /// </summary>
    /// <remarks>
    /// Rulers are also dissatisfied when raising taxes hampers the political growth of a different faction under their authority.
    /// </remarks>
    internal class RulerTaxEmotion : DynamicEmotion
    {
        /// <summary>
        /// Happiness per tax level, read once from the parameter table by name when the type is
        /// initialised.
        /// </summary>
        private static readonly float TaxLevelLowHappiness = Parameters.GetFloat("EconomySys.TaxLevelLowHappiness");
        private static readonly float TaxLevelMediumHappiness = Parameters.GetFloat("EconomySys.TaxLevelMediumHappiness");
        private static readonly float TaxLevelHighHappiness = Parameters.GetFloat("EconomySys.TaxLevelHighHappiness");

        public static float EstimateOpinionChange(TaxLevel taxLevel)
        {
            // Low and High pick their own values; every other level falls back to the medium
            // value.
            float opinionLevel = taxLevel == TaxLevel.Low ? TaxLevelLowHappiness
                : (taxLevel == TaxLevel.High ? TaxLevelHighHappiness : TaxLevelMediumHappiness);

            // Estimates the opinion for a preview of a tax level, assuming full responsibility,
            // unit empathy, and 20 ticks. It does not depend on any particular emotion instance.
            return EstimateNetOpinion(
                emotionIntensity: opinionLevel,
                responsibilityPortion: 1.0f,        // Fully responsible.
                approvalEmpathy: 1.0f,              // Arbitrary, base thing to display.
                ticks: 20);
        }

        [PersistableProperty]
        public Character CurrentLeader { get; private set; }

        /// <summary>
        /// Full blame goes to whatever GetBlamedCharacter returns at construction, computed
        /// separately from taxingCharacter; the stored taxingCharacter is what later decides
        /// whether the emotion still applies.
        /// </summary>
        public RulerTaxEmotion(Game game, Character effectedCharacter, Character taxingCharacter)
            : base(game,
                name: "EconomySys.RulerTaxEmotion",
                responsiblePartyList: ResponsibleParty.Solely(
                    responsibleCharacter: GetBlamedCharacter(effectedCharacter),
                    responsibilityPortion: 1.0f),
                effectedCharacter: effectedCharacter)
        {
            this.CurrentLeader = taxingCharacter;
        }

        protected override void UpdateState()
        {
            this.UpdateStateExceptional();
        }

        protected override System.Collections.Generic.Dictionary<string, object> GetTextDictionary()
        {
            // Medium is the fallback reported when the league, its master faction or the faction
            // is missing.
            TaxLevel taxLevel = TaxLevel.Medium;

            // Leaders report the tax level of their league's master faction;
            // everyone else reports their own faction's tax level.
            if (this.EffectedCharacter.IsLeader())
            {
                League league = this.EffectedCharacter.GetLeague();

                if (league != null && league.MasterFaction != null)
                {
                    taxLevel = league.MasterFaction.Get<FactionEconomy>().TaxLevel;
                }
            }
            else
            {
                Faction faction = this.EffectedCharacter.GetFaction();

                if (faction != null)
                {
                    taxLevel = faction.Get<FactionEconomy>().TaxLevel;
                }
            }

            return base.GetTextDictionary().ChainAdd("TaxLevel", taxLevel);
        }

        public override LazyText GetApprovalDescription(Character responsibleCharacter)
        {
            // Non-negative approval toward the given character reads as low taxes, negative as
            // high.
            return LazyText.Get(this.GetApproval(responsibleCharacter) >= 0 ? "Generally low taxes" : "Generally high taxes");
        }

        /// <summary>
        /// Active only while the character is a ruler and the blamed character is still
        /// CurrentLeader. Otherwise intensity is zero and the emotion finishes once no approval
        /// remains. Nothing here unfinishes it, so a finished emotion is not revived by this
        /// method.
        /// </summary>
        public void UpdateStateExceptional()
        {
            if (this.EffectedCharacter.IsRuler()
                && GetBlamedCharacter(this.EffectedCharacter) == this.CurrentLeader)
            {
                Faction faction = this.EffectedCharacter.GetFaction();

                if (this.EffectedCharacter.IsLeader())
                {
                    // Requires a leader's faction to have a league with a master faction, since
                    // these are dereferenced without checks here.
                    this.Intensity = this.MapTaxLevelToHappiness(faction.League.MasterFaction.Get<FactionEconomy>().TaxLevel);
                }
                else
                {
                    this.Intensity = this.MapTaxLevelToHappiness(faction.Get<FactionEconomy>().TaxLevel);
                }
            }
            else
            {
                this.Intensity = 0;

                if (this.IsNoLongerGeneratingAnyApproval())
                {
                    this.Finish();
                }
            }
        }

        private float MapTaxLevelToHappiness(TaxLevel taxLevel)
        {
            // Low and Medium map to their own values; any other level is treated as High.
            return taxLevel == TaxLevel.Low ? TaxLevelLowHappiness
                : (taxLevel == TaxLevel.Medium ? TaxLevelMediumHappiness : TaxLevelHighHappiness);
        }

        /// <summary>
        /// Gets the character taxing the character right now (or null if it is the head
        /// taxing or no one).
        /// </summary>
        public static Character GetBlamedCharacter(Character character)
        {
            // Requires the character to have a faction, which is dereferenced below. Example: a
            // leader of a master faction yields null, a leader of any other faction yields its
            // current archon, and a non-leader yields their faction's current leader.
            Faction faction = character.GetFaction();

            if (character.IsLeader())
            {
                return faction.IsMasterFaction() ? null : faction.GetCurrentArchon();
            }
            else
            {
                return faction.GetCurrentLeader();
            }
        }
    }
}
