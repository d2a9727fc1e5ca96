/*
 * Five contact levels with explicit values 0 to 4, matching ImportanceLevel's names and numbers
 * one for one, so Lowest is 0 and Highest is 4.
 */
using System.Reflection;
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Relationships.Contact
{
    [Obfuscation(Exclude = true)]
    public enum ContactLevel
    {
        [UsedImplicitly]
        Lowest = 0,

        [UsedImplicitly]
        Low = 1,

        [UsedImplicitly]
        Medium = 2,

        [UsedImplicitly]
        High = 3,

        [UsedImplicitly]
        Highest = 4
    }
}
