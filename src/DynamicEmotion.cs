/*
 * Provides a base for emotions whose intensity is recomputed every tick rather than following a
 * fixed course. Before each tick a subclass's UpdateState sets the new state, and the result is
 * then scaled by the character's modifier impacts. The reference approval it reports comes from
 * the current intensity alone.
 */
namespace Telmetra.StarDynasties.Engine {
    using System;
    using System.Collections.Generic;
    using Simulation.Emotion;
    using Text;

    internal abstract class DynamicEmotion : InternalEmotion {
        #region Private Fields
        #endregion

        #region Public Constructors
        public DynamicEmotion(Game game, string name,
            Character effectedCharacter, List<ResponsibleParty> responsiblePartyList) :
            base(game, name, effectedCharacter, responsiblePartyList)
            { }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Called once per tick before modifier scaling, so any Intensity it sets is multiplied
        /// afterwards.
        /// </summary>
        protected abstract void UpdateState();

        protected override void PreTickUpdateExt() {
            if (IsFinished) {
                throw new InvalidOperationException();
            }

            UpdateState();

            // Scaling is applied after UpdateState. If UpdateState does not reset Intensity, the
            // factor compounds tick after tick.
            Intensity *= ModifierImpact.GetModifierScaling(
                ModifierImpactList, EffectedCharacter, null);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Estimates the approval accumulated from an emotion of the given
        /// intensity over the given number of ticks.
        /// </summary>
        public static float EstimateNetOpinion(float emotionIntensity,
            float responsibilityPortion, float approvalEmpathy, int ticks) {
            float accumulation = 0;
            for (int i = 0; i < ticks; i++) {
                // Decay is applied before the tick's addition, so with a per-tick increase c and
                // retention r, two ticks give c times r plus c.
                accumulation *= EmotionDom.IntensityFractionRetainedPerTickNeutral;
                accumulation += EmotionDom.CalculateApprovalIncrease(emotionIntensity,
                    responsibilityPortion, approvalEmpathy);
            }

            return accumulation;
        }

        public override float CalcInitialReferenceApproval(Character character) {
            return CalcIncrementalReferenceApproval(character);
        }

        public override float CalcIncrementalReferenceApproval(Character character) {
            return EmotionDom.CalculateApprovalIncrease(Intensity, 1,
                RelationshipsDom.GetApprovalEmpathyFor(character, EffectedCharacter));
        }
        #endregion
    }
}
