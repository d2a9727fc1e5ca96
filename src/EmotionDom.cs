/*
 * Manages characters' emotions and turns emotion intensity into approval. Tuning values are read
 * from Parameters once. Awake creates the view and modifier managers, looks up sibling domains and
 * subscribes to revealed event updates, which are passed on to each enabled affected character's
 * approval component. Emotions are added and ended through each character's CharacterEmotion
 * component, and only for enabled characters. The static helpers compute approval from intensity,
 * its per-tick decay, empathy scaling and a visibility threshold; the decay helpers use the
 * neutral retention rate, and several helpers share the MinAbsIntensity threshold.
 */
namespace Telmetra.StarDynasties.Engine {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DomainComponentModel;
    using log4net;
    using Memory.Collections;
    using OpinionSys;
    using Persistence;
    using Simulation.Emotion;
    using Simulation.Emotion.Modifiers;
    using Utility;

    internal class EmotionDom : Domain {
        #region Private Fields
        private static readonly ILog Log = LogManager.GetLogger(typeof(EmotionDom));

        /// <summary>
        /// Smallest absolute value that RoundToZeroIfSmall keeps and that the IsVisibleToPlayer
        /// checks show to the player.
        /// </summary>
        internal static readonly float MinAbsIntensity = Parameters.GetFloat(
            "Emotion.MinAbsIntensity");

        private static readonly float PrideMultiplierNeutral = Parameters.GetFloat(
            "Emotion.PrideMultiplier.Neutral");

        private static readonly float EmpathyMultiplierNeutral = Parameters.GetFloat(
            "Emotion.EmpathyMultiplier.Neutral");

        private static readonly float IntensityFractionRetainedPerTickLoyal =
            Parameters.GetFloat("Approval.IntensityFractionRetainedPerTick.Loyal");

        /// <summary>
        /// Fraction of approval kept each tick; used by the decay helpers here and by
        /// DynamicEmotion.EstimateNetOpinion.
        /// </summary>
        internal static readonly float IntensityFractionRetainedPerTickNeutral =
            Parameters.GetFloat("Approval.IntensityFractionRetainedPerTick.Neutral");

        private static readonly float IntensityFractionRetainedPerTickFickle =
            Parameters.GetFloat("Approval.IntensityFractionRetainedPerTick.Fickle");

        public static readonly float HappinessToApprovalConversionRate =
            Parameters.GetFloat("Approval.HappinessConversionRate");

        private static readonly float MaxHeadPowerGainedRelativeHappiness =
        Parameters.GetFloat("HeadPowerGainedEmotion.MaxRelativeHappiness");

        private static readonly float MinHeadPowerGainedRelativeHappiness =
            Parameters.GetFloat("HeadPowerGainedEmotion.MinRelativeHappiness");

        private static readonly float MinRelativeHappiness = Parameters.GetFloat(
            "LeaderEmotion.MinRelativeHappiness");

        private static readonly float MaxRelativeHappiness = Parameters.GetFloat(
            "LeaderEmotion.MaxRelativeHappiness");

        private static readonly float CrimeIfJustificationProportionLessThan =
            Parameters.GetFloat("Opinion.CrimeIfJustificationProportionLessThan");

        private static readonly float JustificationValidIfPunishmentProportionHigherThan =
            Parameters.GetFloat("Opinion.JustificationValidIfPunishmentProportionHigherThan");
        #endregion

        #region Internal Properties
        private VisibilityDom Visibility;

        private RelationshipsDom Relationships;

        private OpinionDom OpinionMgr;

        private PersonalDom Personal;
        #endregion

        #region Public Properties
        public EmotionViewManager ViewManager { get; private set; }

        public ModifierManager ModifierManager { get; private set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Creates the managers and caches the sibling domains; from the subscription onward,
        /// revealed updates are handled by Events_UpdateRevealed.
        /// </summary>
        public override void Awake() {
            ViewManager = new EmotionViewManager(Game);
            ModifierManager = new ModifierManager(Game);

            Visibility = Game.Domains.Get<VisibilityDom>();
            Relationships = Game.Domains.Get<RelationshipsDom>();
            OpinionMgr = Game.Domains.Get<OpinionDom>();
            Personal = Game.Domains.Get<PersonalDom>();

            Game.IntegrityChecker.AddIntegrityChecker(ViewManager);

            Game.Events.UpdateRevealed += Events_UpdateRevealed;
        }

        /// <summary>
        /// Delivers revealed event emotions to CharacterApprovalFromEmotion objects for extra
        /// approval or disapproval.
        /// </summary>
        private void Events_UpdateRevealed(EventUpdate update) {
            IList<EventEmotion> emotionList = update.EmotionList;

            // An update with no emotion list delivers nothing, and characters disabled since the
            // emotion was made are skipped.
            if (emotionList != null) {
                for (int i = 0; i < emotionList.Count; i++) {
                    if (emotionList[i].EffectedCharacter.IsEnabled) {
                        emotionList[i].EffectedCharacter.Get<CharacterApprovalFromEmotion>()
                        .EmotionRevealed(emotionList[i]);
                    }
                }
            }
        }

        internal void AddEmotion(InternalEmotion emotion) {
            // Null emotions, emotions without an affected character and emotions of disabled
            // characters are dropped silently.
            if (emotion != null && emotion.EffectedCharacter != null
                && emotion.EffectedCharacter.IsEnabled) {
                emotion.EffectedCharacter.Get<CharacterEmotion>().Add(emotion);
            }
        }

        internal void AddEventEmotion(EventUpdate update, string emotionName,
            Character effectedCharacter, List<ResponsibleParty> responsiblePartyList = null,
            float intensityMultiplier = 1) {
            // Checked before construction because the EventEmotion constructor registers itself
            // with the update.
            if (effectedCharacter.IsEnabled) {
                AddEmotion(new EventEmotion(Game, emotionName, effectedCharacter,
                    responsiblePartyList, update, intensityMultiplier));
            }
        }

        internal void AddEventEmotion(EventUpdate update, string emotionName,
            IEnumerable<Character> effectedCharacters,
            List<ResponsibleParty> responsiblePartyList = null, float intensityMultiplier = 1) {
            // Each character gets its own EventEmotion, but all of them share the same update,
            // responsible parties list and multiplier.
            foreach (Character character in effectedCharacters) {
                AddEventEmotion(update, emotionName, character, responsiblePartyList,
                    intensityMultiplier);
            }
        }

        internal T GetEmotion<T>(Character character) where T : InternalEmotion {
            // Returns the first active emotion of type T in list order, or null when there is
            // none.
            return character.Get<CharacterEmotion>().ActiveEmotionList.FirstOrDefault(
                m => m as T != null) as T;
        }

        /// <summary>
        /// Appends emotions onto an IList; if the list is null, one will be
        /// created.
        ///
        /// The IList is returned.
        /// </summary>
        public IList<T> AppendEmotions<T>(Character character, IList<T> emotionList = null)
        where T : InternalEmotion {
            IList<InternalEmotion> emotions = character.Get<CharacterEmotion>().ActiveEmotionList;

            // With no list passed, one is taken from the pool, sized to the active emotion count
            // so it can hold every possible match.
            if (emotionList == null) {
                emotionList = PooledList<T>.Get(emotions.Count);
            }

            for (int i = 0; i < emotions.Count; i++) {
                var emt = emotions[i] as T;

                if (emt != null) {
                    emotionList.Add(emt);
                }
            }

            return emotionList;
        }

        internal IEnumerable<T> GetEmotions<T>(Character character) where T : InternalEmotion {
            // Filtering is lazy, so the result reflects the active list at the time it is
            // enumerated.
            return character.Get<CharacterEmotion>().ActiveEmotionList.Where(m => m as T != null)
            .Cast<T>();
        }

        internal PooledList<T> GetEmotionsPooled<T>(Character character)
        where T : InternalEmotion {
            // The as cast gives null if the list from AppendEmotions is not a PooledList<T>.
            return AppendEmotions<T>(character) as PooledList<T>;
        }

        internal void EndEmotion<T>(Character character, Func<T, bool> predicate = null)
        where T : InternalEmotion {
            if (character.IsEnabled) {
                // Removal goes by predicate on the character's emotion component; a disabled
                // character keeps its emotions untouched.
                character.Get<CharacterEmotion>().Remove(predicate);
            }
        }

        internal void EndEmotion(InternalEmotion emotion) {
            if (emotion.EffectedCharacter.IsEnabled) {
                emotion.EffectedCharacter.Get<CharacterEmotion>().Remove(emotion);
            }
        }

        internal void EndEmotion(Character character, string emotionName) {
            // Ends emotions of any type whose Name equals the given name.
            EndEmotion<InternalEmotion>(character, m => m.Name == emotionName);
        }

        /// <summary>
        /// Truncates very small additions to zero, to avoid confusion and per-tick burn.
        /// </summary>
        internal static float RoundToZeroIfSmall(float intensity) {
            // The comparison uses the absolute value, so both signs are treated alike: with
            // MinAbsIntensity 0.01, an input of -0.004 becomes 0 while 0.02 is kept.
            if (Math.Abs(intensity) < MinAbsIntensity) {
                return 0.0f;
            } else {
                return intensity;
            }
        }
        #endregion

        #region Infrastructure
        internal static float CalculateApprovalIncrease(float emotionIntensity, float responsibility, float approvalEmpathy = 1) {
            // All four factors are multiplied and the product is rounded to zero when small, so a
            // weak emotion or low empathy can yield no approval at all.
            return RoundToZeroIfSmall(
                emotionIntensity * responsibility * approvalEmpathy * HappinessToApprovalConversionRate);
        }

        internal float CalculateApprovalAfterTickDecay(float approval, Character approvingCharacter) {
            return approval * IntensityFractionRetainedPerTickNeutral;
        }

        internal float CalculateApprovalAfterTickDecay(float approval, Character approvingCharacter, int numTicks) {
            // Same as applying the one-tick decay numTicks times: with retention 0.9, an approval
            // of 10 after 3 ticks is 10 × 0.729 = 7.29. Zero ticks returns the approval unchanged.
            return approval * (float)Math.Pow(IntensityFractionRetainedPerTickNeutral, numTicks);
        }

        internal float CalculateHappinessEmpathy(float approval, float contact,
            Character empathisingCharacter) {
            // Contact counts squared here but only linearly in CalculateApprovalEmpathy: contact
            // 0.5 gives approval × 0.25 × the multiplier.
            return approval * contact * contact * EmpathyMultiplierNeutral;
        }

        internal static float CalculateApprovalEmpathy(float approval, float contact) {
            return approval * contact;
        }

        internal bool IsVisibleToPlayer(Character effectedCharacter, float intensity) {
            return Math.Abs(intensity) >= MinAbsIntensity;
        }

        internal static bool IsVisibleToPlayer(float contact, float intensity) {
            // Intensity is scaled by contact first: intensity 0.2 at contact 0.25 gives 0.05,
            // which is visible only if MinAbsIntensity is at most 0.05.
            return Math.Abs(intensity) * contact >= MinAbsIntensity;
        }
        #endregion
    }
}
