/*
 * Three tax levels ordered Low, Medium, High with ordinals 0 to 2; Low is the default.
 */
using System.Reflection;

namespace Telmetra.StarDynasties.Engine.EconomySys
{
    [Obfuscation(Exclude = true)]
    internal enum TaxLevel
    {
        Low,
        Medium,
        High
    }
}
