/*
 * Read-only counters a pool exposes to the telemetry report: gets, creations, releases, discards
 * and derived totals.
 */
namespace Telmetra.StarDynasties.Engine.Memory
{
    internal interface ISimpleSafePoolStats
    {
        int NumGet { get; }
        int NumCreated { get; }
        int NumRetrieved { get; }
        int NumRelease { get; }
        int NumDiscarded { get; }
        int NumKept { get; }
        int Count { get; }
    }
}
