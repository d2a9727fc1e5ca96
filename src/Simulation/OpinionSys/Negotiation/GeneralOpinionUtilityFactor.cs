/*
 * Scores, for negotiation, how a change to a character's general opinion alters their utility. The
 * value is the utility with the change applied, clamped to [-1,1] and scaled by 20, minus the
 * utility at the current opinion; both are passed through DimValLossAvert with a match of 20.
 * AddTo stores the delta and registers this factor in a list, and the one-argument GetValue then
 * reuses that stored delta.
 */
using Telmetra.StarDynasties.Engine.OpinionSys;
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys.Negotiation {
    internal class GeneralOpinionUtilityFactor : Simulation.Negotiation.Utility.UtilityFactor
    {
        /// <summary>
        /// In the masked path the clamp keeps the scaled input within [-20,20].
        /// </summary>
        public const float GeneralOpinionMultiplier = 20.0f;
        public const float GeneralOpinionMatch = 20.0f;

        /// <summary>
        /// Set only by AddTo and 0 until then; with 0 the two terms differ only when the current
        /// general opinion lies outside [-1,1].
        /// </summary>
        private float Delta;

        public GeneralOpinionUtilityFactor(Game game)
            : base(game, "General Opinion")
        {
        }

        public override float GetValue(Character character)
        {
            return GetValue(character, Delta);
        }

        /// <summary>
        /// Delta is overwritten on each call, so if one instance is added to several lists, all of
        /// them read the last delta.
        /// </summary>
        public void AddTo(
            IList<Simulation.Negotiation.Utility.IUtilityFactor> factorList,
            float delta
        ) {
            Delta = delta;
            factorList.Add(this);
        }

        /// <summary>
        /// Example: opinion 0.9 and change 0.3 clamp to 1.0, so the result is DimValLossAvert(20,
        /// 20) minus DimValLossAvert(18, 20).
        /// </summary>
        public float GetValue(Character character, float opinionChange)
        {
            return GetPrototypicalUtilityMasked(character, opinionChange) -
                GetPrototypicalUtility(character);
        }

        public float GetPrototypicalUtilityMasked(Character character, float opinionChange)
        {
            return Simulation.Negotiation.Utility.PrototypicalUtility.DimValLossAvert(
                Math.Max(-1f, Math.Min(1f, character.Get<CharacterOpinion>().GetGeneralOpinion() +
                    opinionChange)
                ) * GeneralOpinionMultiplier,
                GeneralOpinionMatch
            );
        }

        public float GetPrototypicalUtility(Character character)
        {
            return Simulation.Negotiation.Utility.PrototypicalUtility.DimValLossAvert(
                character.Get<CharacterOpinion>().GetGeneralOpinion() * GeneralOpinionMultiplier,
                GeneralOpinionMatch
            );
        }
    }
}
