/*
 * Three claim strengths, declared None, Weak, Strong.
 */
using System.Reflection;

namespace Telmetra.StarDynasties.Engine.Claims
{
    [Obfuscation(Exclude = true)]
    public enum ClaimStrength
    {
        None,
        Weak,
        Strong,
    }
}
