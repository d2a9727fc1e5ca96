/*
 * A source of a LazyText telemetry report; the result may be null, so callers must handle that
 * case.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Diagnostics
{
    public interface ITelemetryReportSource
    {
        [PublicAPI, CanBeNull]
        LazyText GetTelemetryReport();
    }
}
