/*
 * Three visibility tiers for debug features; Public is first, so it is the default value.
 */
namespace Telmetra.StarDynasties.Engine.Diagnostics
{
    public enum DebugVisibility
    {
        Public,
        Trusted,
        Internal
    }
}
