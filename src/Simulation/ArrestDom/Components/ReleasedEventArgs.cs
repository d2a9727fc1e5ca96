/*
 * Pooled payload of a release: the freed character and the house that held it. Free publishes it
 * to both and disposes it afterwards.
 */
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components {
    internal class ReleasedEventArgs : DisposablePooledObject {

        public static ReleasedEventArgs Get(Character character, House arrestingHouse) {
            ReleasedEventArgs releasedEventArgs = Get<ReleasedEventArgs>(() => new ReleasedEventArgs());
            releasedEventArgs.Character = character;
            releasedEventArgs.ArrestingHouse = arrestingHouse;
            return releasedEventArgs;
        }

        public Character Character { get; private set; }

        public House ArrestingHouse { get; private set; }

        private ReleasedEventArgs() {
        }

        /// <summary>
        /// Clears both references so a released instance holds no character or house.
        /// </summary>
        protected override void OnRelease() {
            base.OnRelease();

            Character = null;
            ArrestingHouse = null;
        }

    }
}
