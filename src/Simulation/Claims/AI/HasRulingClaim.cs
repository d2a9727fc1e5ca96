/*
 * Calculation node that scores a character's ruling claim on a star system, reading the character
 * and system from the context by key. It maps claim strength to 0, 0.5 or 1, so AI sums and maps
 * can use it as a number.
 */
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Diplomacy;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Claims;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.AI
{
	internal class HasRulingClaim : CalculationNode
	{
		private readonly string CharMKey;
		private readonly string StarSystemMKey;

		/// <summary>
		/// Both keys must be non-null; they are also used to build the node's description text.
		/// </summary>
		public HasRulingClaim(string charMKey, string starSystemMKey)
			: base(charMKey + " has a ruling claim on " + starSystemMKey + " (0 = none, 0.5 = weak, 1 = strong)")
		{
			Error.Assert(charMKey != null);
			Error.Assert(starSystemMKey != null);

			CharMKey = charMKey;
			StarSystemMKey = starSystemMKey;
		}

		public override float GetValue(Dictionary<string, object> context)
		{
			Character character = context.GetCharacter(CharMKey);
			StarSystem starSystem = context.GetStarSystem(StarSystemMKey);

			CharacterClaims charClaims = character.Get<CharacterClaims>();
			// A character without a CharacterClaims component is treated as having no ruling claim
			// and scores 0.
			if (charClaims == null)
				return 0;

			ClaimStrength claimStrength = charClaims.GetRulingClaimStrength(starSystem);
			// Only None and Weak are named here, so each other strength value returns the full
			// score of 1.
			if (claimStrength == ClaimStrength.None)
				return 0;
			else if (claimStrength == ClaimStrength.Weak)
				return 0.5f;
			else
				return 1;
		}
	}
}
