/*
 * Turns the general opinion of a system's current archon into a rebellion-risk probability. The
 * factor only applies to systems that belong to a faction that is not a master faction and that
 * have a current archon. A low opinion raises the risk and a high opinion lowers it, through a
 * divisor of -100.
 */
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion;
using Environment=System.Environment;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion.Factors
{
    class ArchonOpinionFactor : IRebellionRiskFactor
    {
        private readonly OpinionDom OpinionDom;

        public ArchonOpinionFactor(Game game)
        {
            OpinionDom = game.Domains.Get<OpinionDom>();
        }

        public bool IsValid(StarSystem starSystem)
        {
            return starSystem.Faction != null && !starSystem.Faction.IsMasterFaction() &&
                   starSystem.GetCurrentArchon() != null;
        }

        public float GetProbability(StarSystem starSystem)
        {
            // Example: opinion -20 gives 0.2, and opinion 50 gives -0.5. A negative value lowers
            // the total risk.
            return OpinionDom.GetGeneralOpinion(starSystem.GetCurrentArchon())/-100f;
        }

        public LazyText GetShownReason(StarSystem starSystem)
        {
            return LazyText.Get("General Opinion of ",starSystem.GetCurrentArchon());
        }

        public LazyText GetDescription(StarSystem starSystem)
        {
            return
                LazyText.Get("Colony populations want to be led by individuals of high moral standing, that command respect");
        }
    }
}
