/*
 * Pooled payload for a character's change of hosting house. Get fills the character with its
 * previous and new hosting houses from a pooled or freshly built instance. Callers should dispose
 * the result. OnRelease runs the base release and then nulls every reference, so a reused instance
 * holds no old entities.
 */
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
    class HostingHouseChangedEventArgs : DisposablePooledObject
    {
        public static HostingHouseChangedEventArgs Get(Character character, House prevHostingHouse, House newHostingHouse)
        {
            HostingHouseChangedEventArgs eventArgs = Get<HostingHouseChangedEventArgs>(() => new HostingHouseChangedEventArgs(), 128);
            eventArgs.Character = character;
            eventArgs.PrevHostingHouse = prevHostingHouse;
            eventArgs.NewHostingHouse = newHostingHouse;
            return eventArgs;
        }

        public Character Character { get; private set; }
        public House PrevHostingHouse { get; private set; }
        public House NewHostingHouse { get; private set; }

        private HostingHouseChangedEventArgs()
        {

        }

        protected override void OnRelease()
        {
            base.OnRelease();

            Character = null;
            PrevHostingHouse = null;
            NewHostingHouse = null;
        }
    }
}
