/*
 * Adds rebellion risk when a system's legal ruler has a weak or missing claim to rule it. It
 * matches the faction legitimacy factor in shape, but it calls GetRulingClaimStrength for the
 * legal ruler instead of the owning claim of the faction. GetProbability and GetShownReason each
 * compute the strength again and switch on it the same way, so the text and the number stay in
 * step.
 */
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion.Factors
{
    class RulerLegitimacyFactor : IRebellionRiskFactor
    {
        readonly ClaimsDom ClaimsDom;
        public RulerLegitimacyFactor(Game game)
        {
            ClaimsDom = game.Domains.Get<ClaimsDom>();
        }

        public bool IsValid(StarSystem starSystem)
        {
            // Systems without a legal ruler are excluded. The panel only calls the other methods
            // after IsValid returns true.
            return starSystem.GetLegalRuler() != null;
        }

        public float GetProbability(StarSystem starSystem)
        {
            Character ruler = starSystem.GetLegalRuler();
            ClaimStrength strength = starSystem.Get<StarSystemClaims>().GetRulingClaimStrength(ruler);
            // No claim gives 0.01, and a weak claim gives 0.005. Every other strength gives 0.
            switch (strength)
            {
                case ClaimStrength.None:
                    return 0.01f;
                case ClaimStrength.Weak:
                    return 0.005f;
                default:
                    return 0;
            }
        }

        public LazyText GetShownReason(StarSystem starSystem)
        {
            Character ruler = starSystem.GetLegalRuler();
            ClaimStrength strength = starSystem.Get<StarSystemClaims>().GetRulingClaimStrength(ruler);
            // The cases mirror the probability switch, so a 1% row is always labelled "not
            // legitimate ruler".
            switch (strength)
            {
                case ClaimStrength.None:
                    return LazyText.Get(starSystem.GetLegalRuler(), " not legitimate ruler");
                case ClaimStrength.Weak:
                    return LazyText.Get(starSystem.GetLegalRuler(), " credible but not legitimate ruler");
                default:
                    return LazyText.Get(starSystem.GetLegalRuler(), " is the legitimate ruler");
            }
        }

        public LazyText GetDescription(StarSystem starSystem)
        {
            return LazyText.Get("Without a legitimate claim to rule a system, a ruler will find themselves having to prove their might to their nobles repeatedly.");
        }
    }
}
