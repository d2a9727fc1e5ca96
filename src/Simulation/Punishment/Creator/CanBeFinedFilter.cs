/*
 * Story filter that passes a character only when PunishmentDom reports that their master could
 * fine them, and describes itself in those terms.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Punishment.Creator
{
    class CanBeFinedFilter : PunishmentDomFilter
    {
        public override bool PassesFilter(Character character) {
            return PunishmentDom.LevyFine.CanBeFinedByMaster(character);
        }

        public override string GetDescriptionScript() {
            return "punishable by being levied a fine";
        }
    }
}
