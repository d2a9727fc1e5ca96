/*
 * Pooled event payload that names the faction whose politically nearby set may have changed; Get
 * takes an instance from the pool and sets its faction.
 */
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components
{
    class PoliticallyNearbyFactionsPossibleChangeEventArgs : DisposablePooledObject
	{
		public static PoliticallyNearbyFactionsPossibleChangeEventArgs Get(Faction faction)
        {
            PoliticallyNearbyFactionsPossibleChangeEventArgs eventArgs = PoliticallyNearbyFactionsPossibleChangeEventArgs.Get<PoliticallyNearbyFactionsPossibleChangeEventArgs>(
                delegate { return new PoliticallyNearbyFactionsPossibleChangeEventArgs();}, 128);
            eventArgs.Faction = faction;
            return eventArgs;
        }

		public Faction Faction { get; private set; }

        protected PoliticallyNearbyFactionsPossibleChangeEventArgs()
		{}

		protected override void OnRelease()
		{
			base.OnRelease ();

			// Clears the faction on release so an idle pooled instance holds no reference to it.
			Faction = null;
		}
    }
}
