using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Initialisation;

namespace Telmetra.StarDynasties.Engine.Simulation.Traits {
	/// <summary>
	/// Allows all factions to be a candidate
	/// </summary>
	class LeaderTraitsFactionPicker : IPlayerFactionPicker {

		/// <summary>
		/// Every faction is accepted, including ones with no leader.
		/// </summary>
		public bool IsValidCandidate(Faction faction) {
			return true;
		}

	}
}
