/*
 * Carries the victim and arresting house of one arrest to ArrestedEvent subscribers; instances
 * come from the pooled Get factory, and Arrest disposes each one after publishing it to both
 * character and house.
 */
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components {
    internal class ArrestedEventArgs : Memory.DisposablePooledObject {

        public static ArrestedEventArgs Get(Character victim, House arrestingHouse) {
            ArrestedEventArgs arrestedEventArgs = Get<ArrestedEventArgs>(() => new ArrestedEventArgs());
            arrestedEventArgs.Victim = victim;
            arrestedEventArgs.ArrestingHouse = arrestingHouse;
            return arrestedEventArgs;
        }

        public Character Victim { get; private set; }

        public House ArrestingHouse { get; private set; }

        private ArrestedEventArgs() {
        }

        /// <summary>
        /// Clears both references so a released instance holds no character or house.
        /// </summary>
        protected override void OnRelease() {
            base.OnRelease();

            Victim = null;
            ArrestingHouse = null;
        }

    }
}
