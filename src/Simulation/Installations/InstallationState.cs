using System.Reflection;

namespace Telmetra.StarDynasties.Engine.Simulation.Installations
{
    /// <summary>
    /// Installations can be in different states, only when functional does it provide value.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal enum InstallationState
    {
        /// <summary>
        /// Insitallation is providing it's normal abilities and bonuses
        /// </summary>
        Functional,
        /// <summary>
        /// An Installation has been lightly damaged and can potentially be repaired
        /// </summary>
        UnderRepair,
        /// <summary>
        /// The installation is destroyed and can only go back to through rebuilding.
        /// </summary>
        InDisrepair
    }
}
