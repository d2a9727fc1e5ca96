using System.Reflection;

namespace Telmetra.StarDynasties.Engine.Simulation.Installations
{
    /// <summary>
    /// Represents the rarity of an installation.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal enum InstallationRarity
    {
        /// <summary>
        /// The rarity levels are ordered from Always through to Special.
        /// </summary>
        Always,
        Common,
        Uncommon,
        Rare,
        Special,
    }
}
