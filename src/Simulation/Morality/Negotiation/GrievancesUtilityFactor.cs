/*
 * Values the loss of a grievance, a SocialDebt the character could avenge, in negotiations. AddTo
 * stores the grievance on this instance and adds the instance to the factor list, so GetValue
 * reflects the most recent AddTo call and returns 0 before any. MoralActUtilityFactor also calls
 * GetUtility directly, and GetPrototypicalUtility sums over every crime the character can avenge.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.SocialRank;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Negotiation
{
    internal class GrievancesUtilityFactor : Simulation.Negotiation.Utility.UtilityFactor
    {
        public static readonly float[] GrievanceStrengthMultiplierByVictimRank =
            Simulation.Negotiation.Utility.PrototypicalUtility.GrievanceStrengthMultiplierByVictimRank;

        readonly MoralityDom MoralityDom;
        readonly SocialRankDom SocialRankDom;
        SocialDebt LostGrievance;

        public GrievancesUtilityFactor(Game game) : base(game, "Grievances")
        {
            MoralityDom = Game.Domains.Get<MoralityDom>();
            SocialRankDom = Game.Domains.Get<SocialRankDom>();
        }

        public override float GetValue(Character character)
        {
            if (LostGrievance != null)
                return GetUtility(character, LostGrievance.Actor, LostGrievance.TargetCharacter, LostGrievance.Strength);

            return 0;
        }

        public void AddTo(IList<Simulation.Negotiation.Utility.IUtilityFactor> factorList, SocialDebt lostGrievance)
        {
            LostGrievance = lostGrievance;
            factorList.Add(this);
        }

        public float GetUtility(Character character, Character actor, Character targetCharacter, int strength)
        {
            // Only the victim is affected, and the result is -strength times the multiplier for
            // the actor's masked rank: strength -2 with a multiplier of 1.5 gives 3.
            if (character == targetCharacter)
                return -1 * strength *
                       GrievanceStrengthMultiplierByVictimRank[(int) SocialRankDom.Calculator.CalculateMasked(actor)];
            return 0;
        }

        public float GetPrototypicalUtility(Character character)
        {
            var value = 0F;
            using (var socialDebts = MoralityDom.GetCrimesThatCanBeRevengedBy(character))
            {
                foreach (var fav in socialDebts)
                    value += fav.Strength * GrievanceStrengthMultiplierByVictimRank[(int) fav.Actor.Get<Simulation.SocialRank.Components.CharacterSocialRank>().Rank];
            }
            return value;
        }
    }
}
