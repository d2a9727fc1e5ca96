/*
 * Applies to every system and ties rebellion risk to the infrastructure level of the system's
 * StarEconomy component. Low development raises the risk.
 */
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion.Factors
{
    class PovertyFactor : IRebellionRiskFactor
    {
        private readonly EconomyDom EconomyDom;

        public PovertyFactor(Game game)
        {
            EconomyDom = game.Domains.Get<EconomyDom>();
        }

        public bool IsValid(StarSystem starSystem)
        {
            return true;
        }

        public float GetProbability(StarSystem starSystem)
        {
            StarEconomy economy = starSystem.Get<StarEconomy>();
            // Example: level 0 gives 0.02, level 5 gives 0.01 and level 10 gives 0. Levels above
            // 10 make the result negative, which lowers the total.
            return (1 - (economy.InfrastructureLevel/10.0f))/50;
        }

        public LazyText GetShownReason(StarSystem starSystem)
        {
            return LazyText.Get("Poverty");
        }

        public LazyText GetDescription(StarSystem starSystem)
        {
            return LazyText.Get("Systems where the economy has been developed are more stable");
        }
    }
}
