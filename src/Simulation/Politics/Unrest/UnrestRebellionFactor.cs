/*
 * Feeds a system's SystemUnrestComponent.Unrest value into rebellion risk unchanged, is valid for
 * every system, and uses fixed reason and description texts.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Unrest {
    class UnrestRebellionFactor : IRebellionRiskFactor {
        private static LazyText Reason = LazyText.Get("Unrest");

        public bool IsValid(StarSystem starSystem) {
            return true;
        }
        public float GetProbability(StarSystem starSystem) {
            // Expects every system it is asked about to carry a SystemUnrestComponent, since the
            // result of Get is read without a null check.
            return starSystem.Get<SystemUnrestComponent>().Unrest;
        }
        public LazyText GetShownReason(StarSystem starSystem) {
            return Reason;
        }

        public LazyText GetDescription(StarSystem starSystem) {
            return LazyText.Get("Sometimes unrest just flares up unexpectedly, but diplomats from other rulers and leaders can also secretly spread dissent amongst the nobles of a system");
        }
    }
}
