/*
 * Immutable pair of a claimed entity and a strength, used as an entry in the masked leading claim
 * view.
 */
using Telmetra.StarDynasties.Engine.Claims;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Components
{
	internal struct MaskedClaim
	{
		public MaskedClaim(DomainComponentModel.Entity claimed, ClaimStrength strength)
		{
			this.Claimed = claimed;
			this.Strength = strength;
		}

		public readonly DomainComponentModel.Entity Claimed;

		public readonly ClaimStrength Strength;
	}
}
