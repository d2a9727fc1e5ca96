/*
 * Calculation node that reports how strong a character's leading claim on a faction is, reading
 * both entities from the context by key. It returns 0 for none, 0.5 for weak and 1 for anything
 * stronger.
 */
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Claims;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.AI
{
	internal class HasLeadingClaim : CalculationNode
	{
		private readonly string CharMKey;
		private readonly string FactionMKey;

		/// <summary>
		/// Both keys must be non-null; they also build the node's descriptive label.
		/// </summary>
		public HasLeadingClaim(string charMKey, string factionMKey)
			: base(charMKey + " has a leading claim on " + factionMKey + " (0 = none, 0.5 = weak, 1 = strong)")
		{
			Error.Assert(charMKey != null);
			Error.Assert(factionMKey != null);

			CharMKey = charMKey;
			FactionMKey = factionMKey;
		}

		public override float GetValue(Dictionary<string, object> context)
		{
			Character character = context.GetCharacter(CharMKey);
			Faction faction = context.GetFaction(FactionMKey);

			CharacterClaims charClaims = character.Get<CharacterClaims>();
			// A character without a CharacterClaims component scores 0, the same as having no
			// claim.
			if (charClaims == null)
				return 0;

			ClaimStrength claimStrength = charClaims.GetLeadingClaimStrength(faction);
			// Only None and Weak are tested explicitly, so every other strength value maps to 1.
			if (claimStrength == ClaimStrength.None)
				return 0;
			else if (claimStrength == ClaimStrength.Weak)
				return 0.5f;
			else
				return 1;
		}
	}
}
