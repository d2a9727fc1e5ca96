/*
 * A character filter that passes when the character's arrest component allows arrest and the ruler
 * of their current location exists and passes CanBeArrestedBy. These are the same checks that
 * DoArrestCharacterEffect.Do makes, so a character that passes will get through that effect's
 * guards as long as nothing changes in between.
 */
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Creator.Filters
{
    internal class CanBeArrestedFilter : Filter<Character>
    {
        public CanBeArrestedFilter() : base(null, null)
        {
            HelpInfo = "Can this character be arrested by the ruler of the system they are currently \r\n" +
                        "located in?";
        }

        /// <summary>
        /// A missing component or CanBeArrested being false fails before the location's ruler is
        /// looked up.
        /// </summary>
        public override bool PassesFilter(Character character)
        {
            var characterArrest = character.Get<CharacterArrest>();
            if(characterArrest != null && characterArrest.CanBeArrested)
            {
                var ruler = character.Location.GetCurrentRuler();
                return ruler != null && characterArrest.CanBeArrestedBy(ruler);
            }

            return false;
        }

        public override string GetDescriptionScript()
        {
            return "arrestable by the ruler of their current location";
        }
    }
}
