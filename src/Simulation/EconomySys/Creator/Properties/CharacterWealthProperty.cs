/*
 * Numeric story property that reads a character's current wealth in credits from its
 * CharacterEconomy.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.EconomySys;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator.Properties
{
    internal class CharacterWealthProperty : NumericProperty<Character>
    {
        /// <summary>
        /// Passes 0 and 10000 to the base numeric property as its bounds.
        /// </summary>
        public CharacterWealthProperty()
            : base(0, 10000)
        {

        }

        public override float GetValue(Character character)
        {
            if (character != null)
            {
                var economy = character.Get<CharacterEconomy>();
                if (economy != null)
                {
                    return economy.Wealth;
                }
            }
            // A null character, or one without an economy, reads as 0.
            return 0;
        }

        public override string GetDescriptionScript()
        {
            return "credits";
        }
    }
}
