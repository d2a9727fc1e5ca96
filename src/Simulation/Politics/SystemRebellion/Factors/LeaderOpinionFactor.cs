/*
 * Turns the general opinion of a system's current leader into a rebellion-risk probability.
 * Capital systems and systems without a leader are excluded. The divisor is -50, which makes this
 * factor twice as sensitive as one that divides by -100.
 */
using System;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion;
using Environment = System.Environment;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion.Factors
{
    class LeaderOpinionFactor : IRebellionRiskFactor
    {
        private readonly OpinionDom OpinionDom;

        public LeaderOpinionFactor(Game game)
        {
            OpinionDom = game.Domains.Get<OpinionDom>();
        }

        public bool IsValid(StarSystem starSystem)
        {
            // Capital systems are skipped even when they have a leader.
            return !starSystem.IsCapitalSystem() && starSystem.GetCurrentLeader()!=null;
        }

        public float GetProbability(StarSystem starSystem)
        {
            // Example: opinion -10 gives 0.2, and opinion 25 gives -0.5, which lowers the total
            // risk.
            return (OpinionDom.GetGeneralOpinion(starSystem.GetCurrentLeader()) / -50f);
        }

        public LazyText GetShownReason(StarSystem starSystem)
        {
            return LazyText.Get("General Opinion of ", starSystem.GetCurrentLeader());
        }

        public LazyText GetDescription(StarSystem starSystem)
        {
            return
                LazyText.Get(
                    "Colony populations want to be led by individuals of high moral standing, that command respect");
        }
    }
}
