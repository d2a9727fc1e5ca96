/*
 * Numeric story property giving how many ticks have passed since a character's arrest, or 0 when
 * the character has no CharacterArrest component; the range given to the base runs from -100 to
 * 100.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Creator
{
    class TurnsSinceArrestedProperty : NumericProperty<Character>
    {
        public override float GetValue(Character character)
        {
            var characterArrest = character.Get<CharacterArrest>();
            if (characterArrest != null)
            {
                // Example: arrested at tick 40 with the galaxy now at tick 55 gives 15.
                return Game.Galaxy.CurrentTime.Tick - characterArrest.ArrestedTick;
            }

            return 0;
        }

        public override string GetDescriptionScript()
        {
            return Parameters.GetString("Prediction.Property.TurnsSinceArrested", true);
        }

        public TurnsSinceArrestedProperty() : base(minRange: -100, maxRange: 100)
        {
        }
    }
}
