/*
 * Pooled event payload for a removed charge. It carries the character, the charge and whether the
 * removal was an expiry. Get fills all three properties on a pooled or newly built instance.
 * OnRelease clears the two references before reuse.
 */
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Charging
{
    /// <summary>
    /// Used by the morality domain to report when a charge is removed.
    /// </summary>
    class CharacterChargeRemovedEventArgs : DisposablePooledObject
    {
        public static CharacterChargeRemovedEventArgs Get(Character character, JusticeCharge charge, bool isExpiry)
        {
            CharacterChargeRemovedEventArgs eventArgs = Get<CharacterChargeRemovedEventArgs>(delegate() { return new CharacterChargeRemovedEventArgs(); }, 128);

            eventArgs.Character = character;
            eventArgs.Charge = charge;
            eventArgs.IsExpiry = isExpiry;

            return eventArgs;
        }

        public Character Character { get; private set; }
        public JusticeCharge Charge { get; private set; }
        /// <summary>
        /// OnRelease leaves this flag alone. That is fine because Get always writes it, so a reused
        /// instance reports the caller's value.
        /// </summary>
        public bool IsExpiry { get; private set; }

        private CharacterChargeRemovedEventArgs() { }

        protected override void OnRelease()
        {
            // Only the object references are cleared, so a pooled instance does not hold the
            // character or charge alive.
            Character = null;
            Charge = null;
        }
    }
}
