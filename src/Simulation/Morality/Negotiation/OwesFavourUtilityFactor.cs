/*
 * Values a favour the given character owes someone else, for negotiation. AddTo stores the
 * strength and the owed character on this instance, so GetValue and AppendName reflect the latest
 * AddTo. MoralActUtilityFactor calls GetUtilityFrom directly when the character received a
 * positive act, passing the actor as the owed character.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.SocialRank;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Negotiation
{
    internal class OwesFavourUtilityFactor : Simulation.Negotiation.Utility.UtilityFactor
    {
        static readonly float[] OwedFavourMultiplierByRank = Simulation.Negotiation.Utility.PrototypicalUtility.OwedFavourMultiplierByRank;

        readonly MoralityDom MoralityDom;
        readonly SocialRankDom SocialRankDom;
        int Strength;
        Character OwedCharacter;

        public OwesFavourUtilityFactor(Game game) : base(game)
        {
            MoralityDom = Game.Domains.Get<MoralityDom>();
            SocialRankDom = Game.Domains.Get<SocialRankDom>();
        }

        public override void AppendName(Character character, LazyText text, TextContext context)
        {
            text.Append("Owe a favour to ", OwedCharacter);
        }

        public override float GetValue(Character character)
        {
            return GetUtilityFrom(character, OwedCharacter, Strength);
        }

        public void AddTo(IList<Simulation.Negotiation.Utility.IUtilityFactor> factorList, int strength, Character owedCharacter)
        {
            Strength = strength;
            OwedCharacter = owedCharacter;
            factorList.Add(this);
        }

        public float GetUtilityFrom(Character character, Character owedCharacter, int strength)
        {
            // Only the strength and the owed character's masked rank decide the result; the
            // character argument is unused.
            return strength * OwedFavourMultiplierByRank[(int) SocialRankDom.Calculator.CalculateMasked(owedCharacter)];
        }

        public float GetPrototypicalUtility(Character character)
        {
            var value = 0F;
            using (var socialDebts = MoralityDom.GetFavoursWhichCanBeReturnedBy(character))
            {
                foreach (var fav in socialDebts)
                    value += fav.Strength * OwedFavourMultiplierByRank[(int) fav.Actor.Get<Simulation.SocialRank.Components.CharacterSocialRank>().Rank];
            }
            return value;
        }
    }
}
