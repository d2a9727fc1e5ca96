/*
 * Tests that Parameters.GetString reads a known setting and returns null for an absent key.
 */
using Telmetra.StarDynasties.Engine;
using Xunit;

namespace Engine.Tests
{
    public class ParametersTests
    {
        [Fact]
        public void ReadsSettingsFromTheConfigFolder()
        {
            Assert.Equal("config/log4net.config", Parameters.GetString("General.LoggingConfigFile"));
            // A missing key must yield null rather than throw.
            Assert.Null(Parameters.GetString("No.Such.Key"));
        }
    }
}
