/*
 * Three levels of integrity checking; UIRobust is first and therefore the default value.
 */
namespace Telmetra.StarDynasties.Engine.Diagnostics
{
    public enum IntegrityLevel
    {
        UIRobust,
        Good,
        Exhaustive
    }
}
