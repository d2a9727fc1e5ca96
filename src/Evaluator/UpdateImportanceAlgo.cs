/*
 * Three algorithm choices for update importance; Maximum is first and so the default value.
 */
using System.Reflection;
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Evaluator
{
    [Obfuscation(Exclude = true)]
    internal enum UpdateImportanceAlgo
    {
        [UsedImplicitly]
        Maximum,

        [UsedImplicitly]
        MinimumTwo,

        [UsedImplicitly]
        Minimum
    }
}
