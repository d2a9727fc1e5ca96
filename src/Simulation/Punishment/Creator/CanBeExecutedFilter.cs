/*
 * Story filter that passes a character only when PunishmentDom reports that their system's ruler
 * could execute them, and describes itself in those words.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Punishment.Creator
{
    class CanBeExecutedFilter : PunishmentDomFilter
    {
        public override bool PassesFilter(Character character) {
            return PunishmentDom.ExecuteCharacter.CanBeExecutedByRuler(character);
        }

        public override string GetDescriptionScript() {
            return "executable by the system's ruler";
        }
    }
}
