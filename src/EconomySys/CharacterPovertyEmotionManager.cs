/*
 * Keeps each character's house-poverty emotions in step with their house. A per-character
 * component listens for the character changing house. While the character belongs to a house, it
 * also listens for that house's head, ruling-status and home-system changes. It answers every such
 * event by re-running one reconciliation step. That step refreshes each existing
 * HousePovertyEmotion and, for a member of a ruling house with a current head, adds one aimed at
 * that head if none already is. Each emotion keeps the head it was created for and is intense only
 * while that head still leads a ruling house in poverty this tick; stale ones later finish.
 */
namespace Telmetra.StarDynasties.Engine.EconomySys
{

    using Diagnostics;
    using DomainComponentModel;
    using Memory.Collections;
    using Persistence;
    using Simulation.Core;
    using Simulation.Core.Events;

    /// <summary>
    /// Manages the <see cref="HousePovertyEmotion"/> experienced by a character.
    /// </summary>
    [AttachOnEnable(typeof(Character), false)]
    [DetachOnDisable(true)]
    internal class CharacterPovertyEmotionManager : CharacterComponent, IIntegrityChecker,
        IEntityEventSubscriber<CharacterHouseChangedEventArgs>,
        IEntityEventSubscriber<LegalHeadChangedEventArgs>,
        IEntityEventSubscriber<ActingHeadChangedEventArgs>,
        IEntityEventSubscriber<RulingHouseChangedEventArgs>,
        IEntityEventSubscriber<HouseHomeSystemChangedEventArgs>
    {
        /// <summary>
        /// Emotion domain, resolved once in OnAttach; OnStart, the integrity check and every
        /// handler read and add emotions through it.
        /// </summary>
        private EmotionDom EmotionDom;

        public override void OnAttach()
        {
            this.EmotionDom = this.Game.Domains.Get<EmotionDom>();
        }

        public override void OnStart()
        {
            // The character-level subscription comes first; the house-level subscriptions below
            // are then moved from house to house by the house-change handler.
            this.Character.Get<CharacterHouseChangedEvent>().Subscribe(this);

            if (this.Character.House != null)
            {
                // Covers a character who already belongs to a house at start, since no
                // house-change event will report that membership.
                SubsribeToHouseEvents(this.Character.House);
            }

            // Reconciles once up front so the emotions match the current house state before any
            // event has fired.
            EnsureCorrect();
        }

        void IIntegrityChecker.IntegrityCheck(IntegrityReport report)
        {
            // Outside a ruling house every poverty emotion must have zero intensity; the first
            // non-zero one ends the check with a single failure.
            if (this.Character.House == null || !this.Character.House.IsRuling())
            {
                using (PooledList<HousePovertyEmotion> emotions = this.EmotionDom.GetEmotionsPooled<HousePovertyEmotion>(this.Character))
                {
                    for (int i = 0; i < emotions.Count; i++)
                    {
                        if (emotions[i].Intensity != 0)
                        {
                            report.AddFailure(this.Character.ToString() + " is experiencing non-zero house poverty emotions when they are not a member of a ruling house");
                            return;
                        }
                    }
                }
            }
            else
            {
                // Inside a ruling house at most one emotion may be non-zero; scanning stops at the
                // second one found.
                int nonZeroCount = 0;

                using (PooledList<HousePovertyEmotion> emotions = this.EmotionDom.GetEmotionsPooled<HousePovertyEmotion>(this.Character))
                {
                    for (int i = 0; i < emotions.Count; i++)
                    {
                        if (emotions[i].Intensity != 0)
                        {
                            nonZeroCount++;

                            if (nonZeroCount > 1)
                            {
                                report.AddFailure(this.Character.ToString() + " is experiencing multiple non-zero house poverty emotions");
                                break;
                            }
                        }
                    }
                }

                // Separately, exactly one emotion must name the character's current head; zero
                // (none added) or two (a duplicate) both fail, and the message carries the count.
                int sameHeadCount = 0;

                // Should never see character multiple times in the same house, so we can assume count is 0 or 1.
                foreach (HousePovertyEmotion emotion in this.EmotionDom.GetEmotions<HousePovertyEmotion>(this.Character))
                {
                    if (emotion.CurrentHead == this.Character.GetCurrentHead())
                    {
                        sameHeadCount++;
                    }
                }

                if (sameHeadCount != 1)
                {
                    report.AddFailure(this.Character.ToString() + " is not experiencing exactly one house poverty emotion blamed on their current head (has " + sameHeadCount + ")");
                }
            }
        }

        /// <summary>
        /// Order matters: the old house's four subscriptions are dropped first so its events stop
        /// reaching this character, then emotions are reconciled against Character.House, then the
        /// new house is subscribed.
        /// </summary>
        public void HandleEvent(Entity entity, CharacterHouseChangedEventArgs eventArgs)
        {
            if (eventArgs.PrevHouse != null)
            {
                eventArgs.PrevHouse.Get<LegalHeadChangedEvent>().Unsubscribe(this);
                eventArgs.PrevHouse.Get<ActingHeadChangedEvent>().Unsubscribe(this);
                eventArgs.PrevHouse.Get<RulingHouseChangedEvent>().Unsubscribe(this);
                eventArgs.PrevHouse.Get<HouseHomeSystemChangedEvent>().Unsubscribe(this);
            }

            EnsureCorrect();

            if (eventArgs.NewHouse != null)
            {
                SubsribeToHouseEvents(eventArgs.NewHouse);
            }
        }

        private void SubsribeToHouseEvents(House house)
        {
            house.Get<LegalHeadChangedEvent>().Subscribe(this);
            house.Get<ActingHeadChangedEvent>().Subscribe(this);
            house.Get<RulingHouseChangedEvent>().Subscribe(this);
            house.Get<HouseHomeSystemChangedEvent>().Subscribe(this);
        }

        /// <summary>
        /// Head, ruling-status and home-system changes all run the same full reconciliation; the
        /// event arguments are not inspected.
        /// </summary>
        public void HandleEvent(Entity entity, LegalHeadChangedEventArgs eventArgs)
        {
            EnsureCorrect();
        }

        public void HandleEvent(Entity entity, ActingHeadChangedEventArgs eventArgs)
        {
            EnsureCorrect();
        }

        public void HandleEvent(Entity entity, RulingHouseChangedEventArgs eventArgs)
        {
            EnsureCorrect();
        }

        public void HandleEvent(Entity entity, HouseHomeSystemChangedEventArgs eventArgs)
        {
            EnsureCorrect();
        }

        /// <summary>
        /// For a ruling house with a head, each existing emotion is updated and a new one is added
        /// only when none names that head, which keeps at most one emotion per head. If the ruling
        /// house has no current head, nothing is updated or added.
        /// </summary>
        private void EnsureCorrect()
        {
            House house = this.Character.House;

            // A character without a house is handled like a member of a non-ruling house.
            if (house != null && house.IsRuling())
            {
                Character currentHead = house.GetCurrentHead();

                if (currentHead != null)
                {
                    bool foundConsistent = false;

                    // Every emotion is updated even after a match is found, because the others may
                    // name a former head and need to zero out and finish.
                    foreach (HousePovertyEmotion emotion in this.EmotionDom.GetEmotions<HousePovertyEmotion>(this.Character))
                    {
                        foundConsistent |= emotion.CurrentHead == currentHead;
                        emotion.UpdateStateExceptional();
                    }

                    if (!foundConsistent)
                    {
                        this.EmotionDom.AddEmotion(new HousePovertyEmotion(
                            this.Game,
                            this.Character,
                            currentHead));
                    }
                }
            }
            else
            {
                // Outside a ruling house, each update drops intensity to zero and finishes the
                // emotion once it no longer generates approval.
                foreach (HousePovertyEmotion emotion in this.EmotionDom.GetEmotions<HousePovertyEmotion>(this.Character))
                {
                    emotion.UpdateStateExceptional();
                }
            }
        }
    }

    /// <summary>
    /// This character is bothered by the sub-par wealth of their house.
    /// </summary>
    internal class HousePovertyEmotion : DynamicEmotion
    {
        /// <summary>
        /// Fixed negative intensity applied only while the blamed head's ruling house is in
        /// poverty; otherwise intensity is zero.
        /// </summary>
        private static readonly float HousePovertyEmotionIntensity = -0.4f;

        [PersistableProperty]
        public Character CurrentHead { get; private set; }

        /// <summary>
        /// Blames currentHead for half of the resulting approval change.
        /// </summary>
        public HousePovertyEmotion(Game game, Character effectedCharacter, Character currentHead)
            : base(
            game: game,
            name: "EconomySys.HousePovertyEmotion",
            // This is incorrect. They are solely responsible if they are not the legal head.
            // However, affiliation between all members of a house will still result in tension
            // and a decrease in the magnitude of the impact on approval.
            responsiblePartyList: ResponsibleParty.Solely(
                responsibleCharacter: currentHead,
                responsibilityPortion: 0.5f),
            effectedCharacter: effectedCharacter)
        {
            this.CurrentHead = currentHead;
        }

        protected override void UpdateState()
        {
            this.UpdateStateExceptional();
        }

        /// <summary>
        /// Recomputes from scratch on every call: intensity starts at zero and takes the poverty
        /// value only when the character's house is ruling, its current head is CurrentHead and the
        /// house economy reports poverty this tick.
        /// </summary>
        public void UpdateStateExceptional()
        {
            this.Intensity = 0;

            bool found = false;

            House house = this.EffectedCharacter.House;
            if (house != null && house.IsRuling())
            {
                Character currentHead = house.GetCurrentHead();

                if (this.CurrentHead == currentHead)
                {
                    found = true;

                    if (house.Get<HouseEconomy>().IsInPovertyThisTick)
                    {
                        this.Intensity = HousePovertyEmotionIntensity;
                    }
                }
            }

            // A mismatched emotion finishes once it no longer generates approval; a matching one,
            // or one still generating approval, is unfinished, so a match stays alive at zero
            // intensity between poverty ticks. Example: the head changes from A to B; A's emotion
            // drops to zero, stays unfinished while its approval lingers, then finishes.
            if (!found && !this.IsFinished && this.IsNoLongerGeneratingAnyApproval())
            {
                this.Finish();
            }
            else if (found || !this.IsNoLongerGeneratingAnyApproval())
            {
                this.Unfinish();
            }
        }
    }
}
