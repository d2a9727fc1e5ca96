/*
 * Registers the hubris rebellion factor with the system rebellion domain when this domain awakes.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion;

namespace Telmetra.StarDynasties.Engine.Simulation.Hubris
{
    internal class HubrisDom : Domain
    {
        public override void Awake()
        {
            Game.Domains.Get<SystemRebellionDom>().Add(new HubrisRebellionFactor());
        }
    }
}
