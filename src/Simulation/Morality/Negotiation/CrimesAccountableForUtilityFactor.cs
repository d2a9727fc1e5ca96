/*
 * Turns crimes into negotiation utility by multiplying each crime strength by a factor for the
 * victim's social rank and a factor for the criminal's rank. An instance can serve as a single
 * list entry: AddTo stores one grievance's strength and victim and adds the factor, and GetValue
 * later evaluates it for the criminal. Each AddTo call overwrites the stored values.
 * GetPrototypicalUtility instead sums the product over every crime that MoralityDom reports the
 * character accountable for.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.SocialRank.Components;
using Telmetra.StarDynasties.Engine.SocialRank;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Negotiation {
    internal class CrimesAccountableForUtilityFactor : UtilityFactor {
        private readonly MoralityDom MoralityDom;
        private readonly SocialRankDom SocialRankDom;
        
		/// <summary>
		/// These arrays are indexed by the integer value of a social rank, so every rank value must
		/// fall within their length.
		/// </summary>
		private static readonly float[] CrimeStrengthMultiplierByVictimRank = PrototypicalUtility.CrimeStrengthMultiplierByVictimRank;
		private static readonly float[] CrimeStrengthMultiplierByCriminalRank = PrototypicalUtility.CrimeStrengthMultiplierByCriminalRank;

        private int Strength;
        /// <summary>
        /// Set only by AddTo; it is null until AddTo is called.
        /// </summary>
        private Character AggrievedCharacter;

        public CrimesAccountableForUtilityFactor(Game game) : base(game, null) {
            this.MoralityDom = this.Game.Domains.Get<MoralityDom>();
            this.SocialRankDom = this.Game.Domains.Get<SocialRankDom>();
        }

        public override void AppendName(Character character, LazyText text, TextContext context) {
            text.Append(this.AggrievedCharacter, " has grievance against me");
        }

        /// <summary>
        /// The character here is the criminal whose rank picks the second multiplier.
        /// </summary>
        public override float GetValue(Character character) {
            return GetUtilityFrom(character, this.AggrievedCharacter, this.Strength);
        }

        public void AddTo(IList<IUtilityFactor> factorList, int strength, Character aggrievedCharacter) {
            this.Strength = strength;
            this.AggrievedCharacter = aggrievedCharacter;
            factorList.Add(this);
        }

        /// <summary>
        /// Ranks come from the masked calculation. Example: strength -4, victim factor 1.5 and
        /// criminal factor 0.5 give -3.
        /// </summary>
        public float GetUtilityFrom(Character character, Character aggrievedCharacter, int strength) {
            return strength * CrimeStrengthMultiplierByVictimRank[(int)this.SocialRankDom.Calculator.CalculateMasked(aggrievedCharacter)]
                * CrimeStrengthMultiplierByCriminalRank[(int)this.SocialRankDom.Calculator.CalculateMasked(character)];
        }

        /// <summary>
        /// Returns 0 when there are no crimes; the pooled list is disposed when the using block
        /// ends.
        /// </summary>
        public float GetPrototypicalUtility(Character character) {
            float utility = 0;
            using(PooledList<SocialDebt> socialDebts = this.MoralityDom.GetCrimesAccountableFor(character)) {
                for(int i = 0; i < socialDebts.Count; i++) {
                    // Unlike GetUtilityFrom, this reads the stored CharacterSocialRank components
                    // instead of the masked calculation.
                    utility += socialDebts[i].Strength
                        * CrimeStrengthMultiplierByVictimRank[(int)socialDebts[i].TargetCharacter.Get<CharacterSocialRank>().Rank]
                        * CrimeStrengthMultiplierByCriminalRank[(int)socialDebts[i].Actor.Get<CharacterSocialRank>().Rank];
                }
            }
            return utility;
        }
    }
}
