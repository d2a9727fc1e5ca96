/*
 * Acts as a negotiation utility factor that turns kinship with a stored kin member into a penalty
 * that grows with the character's social rank. AddTo stores the kin member that GetValue later
 * reads, so AddTo must be called before GetValue.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.SocialRank.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Marriage.Negotiation
{
    internal class FOMOBetterMatchUtilityFactor : UtilityFactor
    {
        private readonly KinshipDom KinshipDom;
        private readonly Engine.SocialRank.SocialRankDom SocialRankDom;
        private Character KinMember;

        /// <summary>
        /// Indexed by social rank 0 to 4. For example, a kinship factor of 0.5 at rank 2 gives 0.5
        /// * -3 = -1.5.
        /// </summary>
        private static float[] UtilityMultiplier = new[] { 0f, -1f, -3.0f, -8.0f, -21.0f };

        public FOMOBetterMatchUtilityFactor(Game game) : base(game, "Fear of Missing Out on Better Match")
        {
            KinshipDom = Game.Domains.Get<KinshipDom>();
            SocialRankDom = Game.Domains.Get<Engine.SocialRank.SocialRankDom>();
        }

        public override float GetValue(Character character)
        {
            return KinshipDom.CalculateKinshipFactorMasked(character, KinMember, false) *
                   UtilityMultiplier[(int)SocialRankDom.Calculator.CalculateMasked(character)];
        }

        public void AddTo(IList<IUtilityFactor> factorList, Character kinMember)
        {
            KinMember = kinMember;
            factorList.Add(this);
        }

        /// <summary>
        /// Sums the utility over every character the given character knows.
        /// </summary>
        /// <param name="character"></param>
        public float GetPrototypicalUtility(Character character)
        {
            // Uses the unmasked kinship factor and the character's own rank, so the multiplier is
            // the same for every known character. An empty list gives 0.
            float result = 0;
            for (int i = 0; i < character.KnownCharacterList.Count; i++)
            {
                result += KinshipDom.CalculateKinshipFactor(character, character.KnownCharacterList[i], false) *
                          UtilityMultiplier[
                              (int) character.Get<CharacterSocialRank>().Rank];
            }
            return result;
        }
    }
}
