/*
 * Shared base for punishment story filters; it resolves PunishmentDom from Game whenever
 * references update, leaving it null without a Game.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Punishment;

namespace Telmetra.StarDynasties.Engine.Simulation.Punishment.Creator
{
    abstract class PunishmentDomFilter : Filter<Character>
    {
        protected PunishmentDom PunishmentDom { get; private set; }

        protected PunishmentDomFilter()
            : base(null, null)
        {
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();

            PunishmentDom = Game == null ? null : Game.Domains.Get<PunishmentDom>();
        }
    }
}
