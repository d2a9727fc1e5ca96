/*
 * Pooled payload for a house's current-head change. Get fills the house with its previous and new
 * current heads from a pooled or freshly built instance. OnRelease runs the base release and then
 * clears the references before the instance is reused.
 */
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
    class CurrentHeadChangedEventArgs : DisposablePooledObject
    {
        /// <summary>
        /// Either head may be null, for example when CurrentHeadChangedEvent reads a house with no
        /// legal head.
        /// </summary>
        public static CurrentHeadChangedEventArgs Get(House house, Character prevCurrentHead, Character newCurrentHead)
        {
            CurrentHeadChangedEventArgs eventArgs = Get<CurrentHeadChangedEventArgs>(() => new CurrentHeadChangedEventArgs(), 128);
            eventArgs.House = house;
            eventArgs.PrevCurrentHead = prevCurrentHead;
            eventArgs.NewCurrentHead = newCurrentHead;
            return eventArgs;
        }

        public House House { get; private set; }
        public Character PrevCurrentHead { get; private set; }
        public Character NewCurrentHead { get; private set; }

        private CurrentHeadChangedEventArgs()
        {

        }

        protected override void OnRelease()
        {
            base.OnRelease();

            House = null;
            PrevCurrentHead = null;
            NewCurrentHead = null;
        }
    }
}
