/*
 * Calculation node that scores a faction's owning claim on a star system, reading both from the
 * context by key. The claim strength becomes 0 for None, 0.5 for Weak and 1 for every other value.
 */
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Relationships;
using Telmetra.StarDynasties.Engine.Claims;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.AI
{
	internal class HasOwningClaim : CalculationNode
	{
		private readonly string FactionMKey;
		private readonly string StarSystemMKey;

		/// <summary>
		/// Both keys are asserted non-null and are joined into the node's descriptive label.
		/// </summary>
		public HasOwningClaim(string factionMKey, string starSystemMKey)
			: base(factionMKey + " has an owning claim on " + starSystemMKey + " (0 = none, 0.5 = weak, 1 = strong)")
		{
			Error.Assert(factionMKey != null);
			Error.Assert(starSystemMKey != null);

			FactionMKey = factionMKey;
			StarSystemMKey = starSystemMKey;
		}

		public override float GetValue(Dictionary<string, object> context)
		{
			Faction faction = context.GetFaction(FactionMKey);
			StarSystem starSystem = context.GetStarSystem(StarSystemMKey);

			// The faction must carry a FactionClaims component, since the result is used without a
			// null check.
			FactionClaims facClaims = faction.Get<FactionClaims>();

			ClaimStrength stength = facClaims.GetOwningClaimStrength(starSystem);
			// Any strength besides None or Weak lands in the final branch and scores 1.
			if (stength == ClaimStrength.None)
				return 0;
			else if (stength == ClaimStrength.Weak)
				return 0.5f;
			else
				return 1;
		}
	}
}
