/*
 * Sums, over every character the given character knows, the single-ally value from the politics
 * domain's AllyValueUtilityFactor, once masked and once prototypically. The factor is the masked
 * total minus the prototypical total, so allies valued the same way in both views cancel out.
 */
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation
{
    internal class AllAlliesValueUtilityFactor : UtilityFactor
    {
        private readonly PoliticsDom PoliticsDom;

        public AllAlliesValueUtilityFactor(Game game) : base(game, "Alliances")
        {
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
        }

        public override float GetValue(Character character)
        {
            float value = 0;
            for (int i = 0; i < character.KnownCharacterList.Count; i++)
            {
                value += PoliticsDom.AllyValueUtilityFactor.GetValueMasked(character, character.KnownCharacterList[i]);
            }
            // Example: two known characters worth 30 and 10 masked but 30 and 0 prototypically
            // give 40 - 30 = 10.
            return value - GetPrototypicalUtility(character);
        }

        public float GetPrototypicalUtility(Character character)
        {
            float value = 0;
            for (int i = 0; i < character.KnownCharacterList.Count; i++)
            {
                value += PoliticsDom.AllyValueUtilityFactor.GetPrototypicalUtility(character, character.KnownCharacterList[i]);
            }
            return value;
        }
    }
}
