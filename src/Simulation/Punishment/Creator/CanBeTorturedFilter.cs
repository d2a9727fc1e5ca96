/*
 * Story filter that passes a character only when PunishmentDom reports that their system's ruler
 * could torture them, and describes itself in those words.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Punishment.Creator
{
    class CanBeTorturedFilter : PunishmentDomFilter
    {
        public override bool PassesFilter(Character character) {
            return PunishmentDom.TortureCharacter.CanBeTorturedByRuler(character);
        }

        public override string GetDescriptionScript() {
            return "torturable by the system's ruler";
        }
    }
}
