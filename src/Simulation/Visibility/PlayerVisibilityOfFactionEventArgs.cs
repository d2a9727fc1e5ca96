using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility
{
    /// <summary>
    /// A set of arguments that define who will become visible to the player after faction visibility is changed.
    /// </summary>
    internal class PlayerVisibilityOfFactionEventArgs : DisposablePooledObject
    {
        /// <summary>
        /// Sets the faction visibility parameters to make it visible upon subscription.
        /// </summary>
        /// <param name="faction">The faction.</param>
        /// <returns>A external loaned copy of the arguments, in order to minimize garbage collection.</returns>
        public static PlayerVisibilityOfFactionEventArgs Get(Faction faction)
        {
            // Reuses a pooled instance; Faction is cleared on release, so the args must not be
            // read after they are given back.
            PlayerVisibilityOfFactionEventArgs args = Get(() => new PlayerVisibilityOfFactionEventArgs());

            args.Faction = faction;

            return args;
        }

        private PlayerVisibilityOfFactionEventArgs()
        {

        }

        public Faction Faction { get; private set; }

        protected override void OnRelease()
        {
            Faction = null;
        }
    }
}
