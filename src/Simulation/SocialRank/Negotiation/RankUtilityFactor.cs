/*
 * A negotiation utility factor named "Rank". GetValue takes the ValueOfRank entry for the
 * calculator's masked rank, subtracts the entry for the character's cached actual rank, and scales
 * the difference by Multiplier, so it is zero when both ranks match. Both ranks index ValueOfRank
 * by their enum value. AddTo stores the multiplier on this instance, so the last AddTo call sets
 * it for every list holding the instance.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.SocialRank.Negotiation
{
    using Telmetra.StarDynasties.Engine.SocialRank;
    using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
    using Telmetra.StarDynasties.Engine.Simulation.SocialRank.Components;
    using System;
    using System.Collections.Generic;

    [Serializable]
    internal class RankUtilityFactor : UtilityFactor
    {
        private readonly SocialRankDom SocialRankDom;

        private static readonly float[] ValueOfRank = PrototypicalUtility.ValueOfRank;

        private float Multiplier;
        public RankUtilityFactor(Game game)
            : base(game, "Rank")
        {
            SocialRankDom = Game.Domains.Get<SocialRankDom>();
        }
        public override float GetValue(Character character)
        {
            return (ValueOfRank[(int)SocialRankDom.Calculator.CalculateMasked(character)] - GetPrototypicalUtility(character)) * Multiplier;
        }
        public float GetPrototypicalUtility(Character character)
        {
            return ValueOfRank[(int)character.Get<CharacterSocialRank>().Rank];
        }
        public void AddTo(IList<IUtilityFactor> factorList, float multiplier = 1)
        {
            Multiplier = multiplier;
            factorList.Add(this);
        }
    }
}
