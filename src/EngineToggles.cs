/*
 * Exposes one static read-only switch, UseSteam, set to true.
 */
namespace Telmetra.StarDynasties.Engine
{
    public static class EngineToggles
    {
        public static readonly bool UseSteam = true;
    }
}
