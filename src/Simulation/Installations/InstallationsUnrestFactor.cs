/*
 * Rebellion risk factor that grows as a star system has fewer functional installations; IsValid
 * accepts every system.
 */
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Installations
{
    internal class InstallationsUnrestFactor : Politics.SystemRebellion.IRebellionRiskFactor
    {
        public bool IsValid(StarSystem starSystem)
        {
            return true;
        }

        public float GetProbability(StarSystem starSystem)
        {
            StarInstallations starInstallations = starSystem.Get<StarInstallations>();
            float functionalCount = (starInstallations != null) ? ((float)starInstallations.NumFunctionalInstallations) : 0f;
            // With 0 functional installations, or no StarInstallations, this gives 7/300 ≈ 0.0233.
            // With 7 it gives 0, and above 7 it turns negative.
            return (7f - functionalCount) / 300f;
        }

        public LazyText GetShownReason(StarSystem starSystem)
        {
            return LazyText.Get(Parameters.GetString("Unrest.Factor.Installations.Reason", true));
        }

        public LazyText GetDescription(StarSystem starSystem)
        {
            return LazyText.Get(Parameters.GetString("Unrest.Factor.Installations.Description", true));
        }
    }
}
