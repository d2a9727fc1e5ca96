using System.Reflection;

namespace Telmetra.StarDynasties.Engine.Simulation.Installations
{
    /// <summary>
    /// Represents the cost of building an installation
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal enum InstallationCost
    {
        /// <summary>
        /// Names must stay readable because values are matched by name.
        /// </summary>
        Small,
        Medium,
        Large,
        Exorbitant,
    }
}
