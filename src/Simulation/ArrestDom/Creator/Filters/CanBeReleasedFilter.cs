/*
 * A character filter that passes only for a prisoner whose current location's ruler exists and
 * passes CanBeFreedBy. It mirrors the guards in DoArrestedCharacterReleaseEffect.Do, so a
 * character that passes is one that effect would free, if nothing changes in between.
 */
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Creator.Filters
{
    internal class CanBeReleasedFilter : Filter<Character>
    {
        public CanBeReleasedFilter() : base(null, null)
        {
            HelpInfo = "Is this character under arrest, and can they be released by the ruler that is holding them prisoner?";
        }

        /// <summary>
        /// Characters without the component, or not under arrest, fail before the ruler is looked
        /// up.
        /// </summary>
        public override bool PassesFilter(Character character)
        {
            var characterArrest = character.Get<CharacterArrest>();
            if(characterArrest != null && characterArrest.IsUnderArrest)
            {
                var ruler = character.Location.GetCurrentRuler();
                return ruler != null && characterArrest.CanBeFreedBy(ruler);
            }

            return false;

        }

        public override string GetDescriptionScript()
        {
            return "imprisoned and releasable";
        }
    }
}
