/*
 * Pooled event payload that carries a character and the justice charge reported for it. The static
 * Get takes an instance from the pool, or builds one through the supplied delegate, and fills both
 * properties. OnRelease clears them when the instance goes back to the pool.
 */
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Charging
{
    /// <summary>
    /// Used by the morality domain to report when a charge is made.
    /// </summary>
    class CharacterChargeMadeEventArgs : DisposablePooledObject
    {
        public static CharacterChargeMadeEventArgs Get(Character character, JusticeCharge charge)
        {
            CharacterChargeMadeEventArgs eventArgs = Get<CharacterChargeMadeEventArgs>(delegate() { return new CharacterChargeMadeEventArgs(); }, 128);

            eventArgs.Character = character;
            eventArgs.Charge = charge;

            return eventArgs;
        }

        public Character Character { get; private set; }
        public JusticeCharge Charge { get; private set; }

        /// <summary>
        /// A private constructor means new instances only come from the factory delegate inside
        /// Get.
        /// </summary>
        private CharacterChargeMadeEventArgs() { }

        protected override void OnRelease()
        {
            // Nulling the references stops a pooled instance from keeping the last character and
            // charge reachable while it waits to be reused.
            Character = null;
            Charge = null;
        }
    }
}
