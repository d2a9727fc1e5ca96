/*
 * Models an emotion triggered by an event update. Its intensity starts from a named parameter,
 * falls in a straight line to zero over a parameterised number of ticks, and then the emotion
 * finishes. The constructor links the emotion to its update and works out the starting intensity,
 * and each pre-tick step moves the intensity one fixed step toward zero. Approval is counted once
 * for the whole lifetime, and the update keeps a reference to the emotion while it is unfinished
 * or still producing approval.
 */
namespace Telmetra.StarDynasties.Engine {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Evaluator;
    using Persistence;
    using Text;
    using Utility;

    internal class EventEmotion : InternalEmotion, IEventUpdateReference {
        #region Private Fields
        protected const float MajorIntensity = 0.525f;
        protected const float LargeIntensity = 0.375f;
        protected const float MediumIntensity = 0.225f;
        protected const float SmallIntensity = 0.075f;
        /// <summary>
        /// Negative emotions are stronger than positive ones of the same size: Large- becomes 0.375
        /// × -1.25 = -0.46875.
        /// </summary>
        protected const float NegativeIntensityMultiplier = -1.25f;

        /// <summary>
        /// Not persisted; derived from the emotion's Length parameter in both the constructor and
        /// Initialize.
        /// </summary>
        private float LengthInTicks;
        #endregion

        #region Static Methods
        public static float GetIntensity(string emotionName) {
            float intensity = 0;
            // An empty result leaves intensity at 0, which makes the constructor finish the
            // emotion at once.
            string intensityParameter = Parameters.GetString(emotionName + ".InitialIntensity");

            if (!string.IsNullOrEmpty(intensityParameter)) {
                char lastCharacter = intensityParameter.Last();

                if (lastCharacter == '+' || lastCharacter == '-') {
                    // A size word with a + or - suffix picks a preset; an unrecognised word keeps
                    // intensity at 0 whatever the sign.
                    switch (intensityParameter.Substring(0, intensityParameter.Length - 1)) {
                    case "Major":
                        intensity = MajorIntensity;
                        break;
                    case "Large":
                        intensity = LargeIntensity;
                        break;
                    case "Medium":
                        intensity = MediumIntensity;
                        break;
                    case "Small":
                        intensity = SmallIntensity;
                        break;
                    }

                    if (lastCharacter == '-') {
                        intensity *= NegativeIntensityMultiplier;
                    }
                } else {
                    // Uses the invariant culture's number format, and throws on text that cannot be
                    // parsed.
                    intensity = float.Parse(intensityParameter, CultureInfo.InvariantCulture) / 100.0f;
                }
            }

            return intensity;
        }
        #endregion

        #region Public Persisted Properties
        [PersistableProperty]
        public float InitialIntensity { get; protected set; }

        [PersistableProperty]
        public EventUpdate Update { get; private set; }
        #endregion

        #region Public Constructors
        public EventEmotion(Game game, string name, Character effectedCharacter,
            List<ResponsibleParty> responsiblePartyList, EventUpdate update,
            float initialIntensityMultiplier)
            : base(game, name, effectedCharacter, responsiblePartyList) {
            Update = update;
            Update.AddReference(this);

            LengthInTicks = GetLengthInTicks();
            // Base intensity is scaled once here by the character's modifier impacts and the
            // caller's multiplier; PreTickUpdateExt applies no further scaling.
            Intensity = GetBaseInitialIntensity() *
                ModifierImpact.GetModifierScaling(ModifierImpactList, EffectedCharacter, null) *
                initialIntensityMultiplier;

            // Saved so that the per-tick step and the lifetime approval can be derived from the
            // starting value.
            InitialIntensity = Intensity;

            if (Intensity == 0.0f) {
                // A zero-intensity emotion is finished straight away.
                Finish();
            }
        }
        #endregion

        #region Protected Properties
        private float PerTickDifference {
            get {
                // A fixed step toward zero: a start of 0.375 over 10 ticks gives -0.0375 per tick,
                // while a negative start gives a positive step.
                return (-InitialIntensity) / LengthInTicks;
            }
        }

        protected override bool IsExceptionallyVisibleToPlayer {
            get {
                return Update != null && Update.IsRelatedToPC();
            }
        }
        #endregion

        #region Public Methods
        public override void Initialize(Game game) {
            base.Initialize(game);

            // Recomputed because LengthInTicks is not a persisted property.
            LengthInTicks = GetLengthInTicks();
        }

        public override void Added() {
            if (Update != null) {
                Update.AddEmotion(this);
            }
        }

        protected override void PreTickUpdateExt() {
            if (IsFinished) {
                throw new InvalidOperationException();
            }

            Intensity += PerTickDifference;

            // Catches a last step that overshoots zero. For example, 0.01 - 0.0375 flips the sign,
            // so intensity is clamped to 0 and the emotion finishes.
            if (Math.Sign(Intensity) != Math.Sign(InitialIntensity)) {
                Intensity = 0.0f;
            }

            if (Intensity == 0.0f) {
                Finish();
            }
        }

        public override LazyText GetDescription() {
            string descriptionScript = GetDescriptionScript();

            if (!string.IsNullOrEmpty(descriptionScript)) {
                return Game.ParsingManager.AppendParsedText(
                    descriptionScript, GetTextDictionary(),
                    new TextContext(false, Update.TimeOccurred), null);
            } else {
                return Update.GetSummary(false);
            }
        }

        protected override Dictionary<string, object> GetTextDictionary() {
            // Copies the update's parameters so that adding Intensity does not alter the update's
            // own dictionary.
            Dictionary<string, object> dict = Update?.GetParameterDictionary() == null ?
                new Dictionary<string, object>() :
                new Dictionary<string, object>(Update.GetParameterDictionary());

            dict["Intensity"] = Intensity;

            return dict;
        }

        public override bool IsHiddenToAllOther() {
            return Update.IsHidden;
        }

        public override float CalcInitialReferenceApproval(Character character) {
            return EmotionDom.CalculateApprovalIncrease(
                CalculateLifetimeHappiness(Intensity), 1,
                RelationshipsDom.GetApprovalEmpathyFor(character, EffectedCharacter));
        }

        public override float CalcIncrementalReferenceApproval(Character character) {
            // Lifetime approval is reported only while the intensity is still at its initial
            // value, so it is counted once rather than on every tick.
            if (InitialIntensity == Intensity) {
                return EmotionDom.CalculateApprovalIncrease(CalculateLifetimeHappiness(InitialIntensity),
                    1, RelationshipsDom.GetApprovalEmpathyFor(character, EffectedCharacter));
            } else {
                return 0;
            }
        }

        bool IEventUpdateReference.IsAlive() {
            // The update keeps this reference while the emotion runs, and after it finishes for as
            // long as it still yields approval.
            return !IsFinished || !IsNoLongerGeneratingAnyApproval();
        }
        #endregion

        #region Infrastructure
        protected virtual float GetBaseInitialIntensity() {
            return EventEmotion.GetIntensity(Name);
        }

        protected virtual float GetLengthInTicks() {
            return Telmetra.StarDynasties.Engine.Parameters.GetFloat(Name + ".Length");
        }
        #endregion

        #region Internal Methods
        internal float CalculateLifetimeHappiness(float initialIntensity)
        {
            // Remaining ticks are the intensity divided by the step and rounded: an intensity of
            // 0.15 with a step of -0.0375 gives 4, and numTicks + 1 terms are summed.
            float numTicks = (float)Math.Round(-initialIntensity / PerTickDifference);
            return ExtraMath.SumOfFirstNTermsOfArithmethicSeries(initialIntensity, 0, numTicks + 1);
        }

        internal static float CalculateLifetimeHappiness(float initialIntensity, int lengthInTicks)
        {
            // Uses the given length instead of this emotion's step, so it can be called without an
            // instance.
            return ExtraMath.SumOfFirstNTermsOfArithmethicSeries(initialIntensity, 0, lengthInTicks + 1);
        }
        #endregion
    }
}
