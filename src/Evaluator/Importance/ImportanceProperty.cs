/*
 * Exposes a character's cached importance level to the story property system as a number: the
 * level's integer value divided by 4. A character without a CharacterImportanceCache gets 0.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Property;

namespace Telmetra.StarDynasties.Engine.Evaluator.Importance
{
    internal class ImportanceProperty : NumericProperty<Character>
    {
        public ImportanceProperty()
            : base(null, null, -100,100)
        {
            HelpInfo = "The character's importance, mapped to 0..1";
        }

        public override float GetValue(Character character)
        {
            var result = 0f;
            var importance = character.Get<CharacterImportanceCache>();
            if (importance != null)
            {
                // The cast comes before the division, so this is float division: a level with
                // integer value 3 yields 0.75 instead of being truncated to 0.
                result = (float)importance.ImportanceLevel / 4;
            }
            return result;
        }

        public override string GetDescriptionScript()
        {
            return Parameters.GetString("Prediction.Property.CharacterImportance");
        }
    }
}
