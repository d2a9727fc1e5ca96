using System;

namespace Telmetra.StarDynasties.Engine.Diagnostics
{
    /// <summary>
    /// Used for identifying unused parameters within a telemetry.
    /// </summary>
    internal class UnusedParametersTelemetry : ITelemetryReportSource
    {
        /// <summary>
        /// Gets the telemetry report.
        /// </summary>
        /// <returns></returns>
        public Text.LazyText GetTelemetryReport()
        {
            var text = Text.LazyText.Get();
            
            // Each parameter name is followed by a newline, so the report ends with a trailing
            // newline.
            foreach (string s in Parameters.GetUnrequestedParameters())
            {
                text.Append(s + Environment.NewLine);
            }

            return text;
        }
    }
}
