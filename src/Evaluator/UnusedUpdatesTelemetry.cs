/*
 * Builds a telemetry report that lists, one per line, each key matched by the Audio pattern whose
 * ".Title" parameter was never requested.
 */
using System;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Evaluator
{
    internal class UnusedUpdatesTelemetry : ITelemetryReportSource
    {
        public LazyText GetTelemetryReport()
        {
            LazyText text = LazyText.Get();
            foreach (var key in Parameters.GetKeySubstringList(@"(.*)[.]Audio"))
            {
                if (Parameters.WasRequested(key + ".Title") == false)
                {
                    text.Append(key + Environment.NewLine);
                }
            }
            return text;
        }
    }
}
