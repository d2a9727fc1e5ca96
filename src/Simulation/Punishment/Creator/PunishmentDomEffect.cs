/*
 * Shared base for punishment story effects; it resolves PunishmentDom from Game whenever
 * references update, leaving it null without a Game.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Punishment;

namespace Telmetra.StarDynasties.Engine.Simulation.Punishment.Creator
{
    abstract class PunishmentDomEffect : StoryNodeEffect
    {
        protected PunishmentDom PunishmentDom { get; private set; }

        protected PunishmentDomEffect()
            : base(null, null)
        {
        }

        /// <summary>
        /// Subclasses that override this call the base first, so PunishmentDom is set before they
        /// resolve their own domains.
        /// </summary>
        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();

            PunishmentDom = Game == null ? null : Game.Domains.Get<PunishmentDom>();
        }
    }
}
