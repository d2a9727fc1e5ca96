/*
 * Scores a character's political comfort from the median approval they receive, passed through a
 * curve that weighs losses more heavily than gains. GetValue clamps the masked median approval
 * plus the stored delta to [-1, 1], maps it through the curve and scales it by 40. It then
 * subtracts the same curve applied to the prototypical median approval, which takes no delta and
 * no clamping.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation
{
    internal class PoliticalComfortUtilityFactor : UtilityFactor
    {
        private float Delta;
        private const float Multiplier = 40f;
        private PoliticsDom PoliticsDom;

        /// <summary>
        ///     A logarithmic-looking function which crosses (0,0), reaches +1 at x = +1 and -n at x = -1.
        /// </summary>
        private static float DimValLossAvert(float x, float m = 0.25f, float n = 2f)
        {
            // Example with the defaults m = 0.25 and n = 2: x = 0.25 gives ln 2 / ln 5 ≈ 0.43,
            // while x = -0.25 gives -2 * ln 2 / ln 5 ≈ -0.86, twice the magnitude.
            if (x == 0) return 0;
            if (x > 0)
                return (float)Math.Log(x / m + 1) / (float)Math.Log(1f / m + 1);
            return -n * (float)Math.Log(1 - x / m) / (float)Math.Log(1 + 1f / m);
        }

        public PoliticalComfortUtilityFactor(Game game) : base(game, "Political Comfort")
        {
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
        }

        public override float GetValue(Character character)
        {
            return GetValue(character, Delta);
        }

        /// <summary>
        /// Each AddTo adds a copy that keeps its own delta, so a later AddTo does not change earlier
        /// list entries.
        /// </summary>
        public void AddTo(IList<IUtilityFactor> factorList, float delta)
        {
            Delta = delta;
            factorList.Add((PoliticalComfortUtilityFactor)MemberwiseClone());
        }

        public float GetValue(Character character, float delta)
        {
            // Example: a masked median of 0.5 with delta 0.75 clamps to 1 and gives 1 * 40 = 40,
            // from which the prototypical term is subtracted (0 when the prototypical median is
            // 0).
            return DimValLossAvert(
                       Math.Min(1, Math.Max(-1, PoliticsDom.PoliticalBase.GetMedianApprovalMasked(character) + delta))) *
                   Multiplier - GetPrototypicalUtility(character);
        }

        public float GetPrototypicalUtility(Character character)
        {
            return DimValLossAvert(PoliticsDom.PoliticalBase.GetMedianApproval(character)) * Multiplier;
        }
    }
}
