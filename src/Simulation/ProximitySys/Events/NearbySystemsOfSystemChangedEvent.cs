/*
 * An entity event attached on star system creation. Its arguments, a system and its nearby
 * systems, come from a pooled object type and not from a public constructor. Callers obtain them
 * through the static Get, which fills in both properties.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Events
{
    [AttachOnCreate(typeof(StarSystem), false)]
    class NearbySystemsOfSystemChangedEvent : EntityEvent<NearbySystemsOfSystemChangedEventArgs>
    {

    }

    class NearbySystemsOfSystemChangedEventArgs : DisposablePooledObject
    {
        public static NearbySystemsOfSystemChangedEventArgs Get(StarSystem starSystem, IList<StarSystem> nearbySystems)
        {
            // Both properties are assigned on every call, whether or not the factory delegate is
            // the one that produced the instance.
            var args = Get(() => new NearbySystemsOfSystemChangedEventArgs(), 4);
            args.StarSystem = starSystem;
            args.NearbySystems = nearbySystems;
            return args;
        }

        public StarSystem StarSystem { get; private set; }
        public IList<StarSystem> NearbySystems { get; private set; }

        /// <summary>
        /// Private so that arguments can only be obtained through Get.
        /// </summary>
        private NearbySystemsOfSystemChangedEventArgs()
        {
        }
    }
}
