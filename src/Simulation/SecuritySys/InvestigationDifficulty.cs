/*
 * Investigation difficulty from None to High; None is the zero default.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys
{
    internal enum InvestigationDifficulty
    {
        None,
        Low,
        Medium,
        High
    }
}
