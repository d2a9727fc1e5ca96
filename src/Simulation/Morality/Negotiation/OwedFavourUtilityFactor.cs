/*
 * Values a favour that another character owes the given character, for negotiation. AddTo stores
 * the strength and the owing character on this instance, so GetValue and AppendName describe the
 * latest AddTo. MoralActUtilityFactor calls GetUtilityFrom directly when the character performed a
 * targeted positive act.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.SocialRank;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Negotiation
{
    internal class OwedFavourUtilityFactor : Simulation.Negotiation.Utility.UtilityFactor
    {
        static readonly float[] CallableFavourMultiplierByRank = Simulation.Negotiation.Utility.PrototypicalUtility.CallableFavourMultiplierByRank;

        readonly MoralityDom MoralityDom;
        readonly SocialRankDom SocialRankDom;
        int Strength;
        Character OwingCharacter;

        public OwedFavourUtilityFactor(Game game) : base(game)
        {
            MoralityDom = Game.Domains.Get<MoralityDom>();
            SocialRankDom = Game.Domains.Get<SocialRankDom>();
        }

        public override void AppendName(Character character, LazyText text, TextContext context)
        {
            text.Append(OwingCharacter, " owes me a favour");
        }

        public override float GetValue(Character character)
        {
            return GetUtilityFrom(character, OwingCharacter, Strength);
        }

        public void AddTo(IList<Simulation.Negotiation.Utility.IUtilityFactor> factorList, int strength, Character owingCharacter)
        {
            Strength = strength;
            OwingCharacter = owingCharacter;
            factorList.Add(this);
        }

        public float GetUtilityFrom(Character character, Character owingCharacter, int strength)
        {
            // The character argument is unused: strength 3 against an owing character whose masked
            // rank maps to 0.5 gives 1.5.
            return strength * CallableFavourMultiplierByRank[(int) SocialRankDom.Calculator.CalculateMasked(owingCharacter)];
        }

        public float GetPrototypicalUtility(Character character)
        {
            var value = 0F;
            using (var socialDebts = MoralityDom.GetFavoursThatCanBeCalledInBy(character))
            {
                foreach (var fav in socialDebts)
                    value += fav.Strength * CallableFavourMultiplierByRank[(int) fav.TargetCharacter.Get<Simulation.SocialRank.Components.CharacterSocialRank>().Rank];
            }
            return value;
        }
    }
}
