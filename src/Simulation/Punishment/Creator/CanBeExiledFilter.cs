/*
 * Story filter that passes a character only when PunishmentDom reports that their system's ruler
 * could exile them, and describes itself accordingly.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Punishment.Creator
{
    class CanBeExiledFilter : PunishmentDomFilter
    {
        public override bool PassesFilter(Character character) {
            return PunishmentDom.ExileCharacter.CanBeExiledByRuler(character);
        }

        public override string GetDescriptionScript() {
            return "exileable by the system's ruler";
        }
    }
}
