namespace Telmetra.StarDynasties.Engine.Configuration
{
    /// <summary>
    /// Types whose static constructor AutomaticTypeInitialization.EnsureInitialized runs at start.
    /// </summary>
    public interface IAutomaticallyInitializedType
    {
    }
}
