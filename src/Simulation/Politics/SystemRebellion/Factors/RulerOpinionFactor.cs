/*
 * Turns the general opinion of a system's current ruler into a rebellion-risk probability, for any
 * system that has a ruler. The divisor is -50.
 */
using System;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion;
using Environment = System.Environment;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion.Factors
{
    class RulerOpinionFactor : IRebellionRiskFactor
    {
        private readonly OpinionDom OpinionDom;

        public RulerOpinionFactor(Game game)
        {
            OpinionDom = game.Domains.Get<OpinionDom>();
        }

        public bool IsValid(StarSystem starSystem)
        {
            // Unlike the leader factor, capital systems are included.
            return starSystem.GetCurrentRuler() != null;
        }

        public float GetProbability(StarSystem starSystem)
        {
            // Example: opinion -30 gives 0.6, and opinion 40 gives -0.8.
            return OpinionDom.GetGeneralOpinion(starSystem.GetCurrentRuler())/-50f;
        }

        public LazyText GetShownReason(StarSystem starSystem)
        {
            return LazyText.Get("General Opinion of ",starSystem.GetCurrentRuler());
        }

        public LazyText GetDescription(StarSystem starSystem)
        {
            return
                LazyText.Get(
                    "Colony populations want to be led by individuals of high moral standing, that command respect");
        }
    }
}
