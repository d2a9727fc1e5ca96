/*
 * Five difficulty steps for discovering a secret, from Easy through VeryHard to Never; Easy is the
 * default.
 */
using System.Reflection;
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys
{
    [Obfuscation(Exclude = true)]
    internal enum SecretDiscoveryDifficulty
    {
        [UsedImplicitly] Easy,
        [UsedImplicitly] Medium,
        [UsedImplicitly] Hard,
        [UsedImplicitly] VeryHard,
        [UsedImplicitly] Never
    }
}
