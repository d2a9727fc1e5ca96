using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility
{
    /// <summary>
    /// A set of arguments that define who will become visible to the player after system visibility is changed.
    /// </summary>
    internal class PlayerVisibilityOfSystemEventArgs : DisposablePooledObject
    {
        /// <summary>
        /// Sets the star system visibility parameters to make it visible upon subscription.
        /// </summary>
        /// <param name="starSystem">The star system.</param>
        /// <returns>A external loaned copy of the arguments, in order to minimize garbage collection.</returns>
        public static PlayerVisibilityOfSystemEventArgs Get(StarSystem starSystem)
        {
            // Pooled like the faction args; StarSystem is nulled on release, so hold no reference
            // past release.
            PlayerVisibilityOfSystemEventArgs args = Get(() => new PlayerVisibilityOfSystemEventArgs());

            args.StarSystem = starSystem;

            return args;
        }

        private PlayerVisibilityOfSystemEventArgs()
        {

        }

        public StarSystem StarSystem { get; private set; }

        protected override void OnRelease()
        {
            StarSystem = null;
        }
    }
}
