/*
 * Story filter that passes a character only when its cached importance level equals the level
 * chosen in a child enum selection node. The help text says how each level is meant to be read.
 * The description script names the selected level through ImportanceCalculator.MapToText.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Evaluator.Importance
{
    internal class IsImportanceLevel : ComplexFilter<Character>
    {
        private StoryEnumSelectionNode<ImportanceLevel> ImportanceLevel;

        public IsImportanceLevel()
            : base(null, null)
        {
            HelpInfo = "For reference, importance is to be interpreted as follows;\r\n"
                     + "- Highest. The player’s heir, spouse, lover, and characters with whom the player \r\n"
                     + "    has an interesting history (maybe they acted against the player repeatedly)\r\n"
                     + "- High. The player’s immediate family members, their house’s members, their love \r\n"
                     + "    interests and romantic partners, and the key rulers on the map (these are \r\n"
                     + "    the rulers that are rivals, or targets for expansion)\r\n"
                     + "- Medium. Secondary rulers that are still relevant to the player, heirs of key \r\n"
                     + "    rulers, and any character that is a close or normal kin member\r\n"
                     + "- Low. Remaining rulers, heirs of secondary rulers, and any distant kin member\r\n"
                     + "- Lowest. Everyone else";

            // The node is created, stored in the field and registered as a fixed child in one
            // expression. This way PassesFilter and GetDescriptionScript read the same node.
            AddFixedChild(ImportanceLevel = new StoryEnumSelectionNode<ImportanceLevel>(null, null));
        }


        public override bool PassesFilter(Character character)
        {
            var cache = character.Get<CharacterImportanceCache>();
            // A character without a CharacterImportanceCache never passes, whatever level is
            // selected. The cached level is compared as stored, not recomputed.
            return cache != null && cache.ImportanceLevel == ImportanceLevel.GetSelectedItem();
        }

        public override string GetDescriptionScript()
        {
            return Parameters.Format("Prediction.Filter.IsImportanceLevel", "ImportanceLevel", ImportanceCalculator.MapToText(ImportanceLevel.GetSelectedItem()));
        }
    }
}
