/*
 * Predicted answer in a negotiation: refuse, uncertain or accept; Refuse is the default.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation
{
    public enum ExpectedResponseOutcome
    {
        Refuse,
        Uncertain,
        Accept
    }
}
