/*
 * Adds rebellion risk to any system whose owning faction has a weak or missing claim to it.
 * GetProbability and GetShownReason each read the owning claim strength from the system's
 * StarSystemClaims component and switch on it in the same way. Because of this, the reason text
 * always matches the number shown.
 */
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion.Factors
{
    class FactionLegitimacyFactor : IRebellionRiskFactor
    {
        readonly ClaimsDom ClaimsDom;
        public FactionLegitimacyFactor(Game game)
        {
            ClaimsDom = game.Domains.Get<ClaimsDom>();
        }

        public bool IsValid(StarSystem starSystem)
        {
            // Always true, so every system is evaluated. Systems with a strong claim simply
            // contribute 0.
            return true;
        }

        public float GetProbability(StarSystem starSystem)
        {
            ClaimStrength strength = starSystem.Get<StarSystemClaims>().GetOwningClaimStrength(starSystem.Faction);
            // No claim gives 0.01 (1%), and a weak claim gives 0.005 (0.5%). Any other strength
            // falls to the default and gives 0.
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
            ClaimStrength strength = starSystem.Get<StarSystemClaims>().GetOwningClaimStrength(starSystem.Faction);
            switch (strength)
            {
                // These cases mirror the probability switch, so the text shown agrees with the
                // value listed beside it.
                case ClaimStrength.None:
                    return LazyText.Get(starSystem.Faction, " not legitimate owner");
                case ClaimStrength.Weak:
                    return LazyText.Get(starSystem.Faction, " credible but not legitimate owner");
                default:
                    return LazyText.Get(starSystem.Faction, " is the legitimate owner");
            }
        }

        public LazyText GetDescription(StarSystem starSystem)
        {
            return
                LazyText.Get(
                    "Colonies that are part of factions which do not have a legitimate claim to own them will tend to have secessionist movements that crafty nobles can exploit to mount a popular rebellion");
        }
    }
}
