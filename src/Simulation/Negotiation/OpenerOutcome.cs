/*
 * Result of a negotiation opener, taken directly or as a trade, and accepted or refused.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation
{
    internal enum OpenerOutcome
    {
        Accepted,
        Refused,
        TradeAccepted,
        TradeRefused
    }
}
