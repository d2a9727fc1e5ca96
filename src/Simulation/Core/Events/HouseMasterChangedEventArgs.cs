/*
 * Pooled payload for a house's master-house change. Get fills the house with its previous and new
 * masters, either of which may be null. OnRelease clears all three references before reuse.
 * TriggerEvent disposes it after both publishes.
 */
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
    class HouseMasterChangedEventArgs : DisposablePooledObject
    {
        public static HouseMasterChangedEventArgs Get(House house, House prevMasterHouse, House newMasterHouse)
        {
            HouseMasterChangedEventArgs eventArgs = Get<HouseMasterChangedEventArgs>(() => new HouseMasterChangedEventArgs(), 128);
            eventArgs.House = house;
            eventArgs.PrevMasterHouse = prevMasterHouse;
            eventArgs.NewMasterHouse = newMasterHouse;
            return eventArgs;
        }

        public House House { get; private set; }
        public House PrevMasterHouse { get; private set; }
        public House NewMasterHouse { get; private set; }

        private HouseMasterChangedEventArgs()
        {

        }

        protected override void OnRelease()
        {
            House = null;
            PrevMasterHouse = null;
            NewMasterHouse = null;
        }
    }
}
