/*
 * Calculation node that scores a master faction's claim over a vassal faction, with both factions
 * read from the context by key. None gives 0, Weak gives 0.5 and any other strength gives 1, which
 * lets the result plug into numeric heuristic trees.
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
	internal class HasMasterClaim : CalculationNode
	{
		private readonly string MasterFactionMKey;
		private readonly string VassalFactionMKey;

		public HasMasterClaim(string masterFactionMKey, string vassalFactionMKey)
			: base(masterFactionMKey + " has a master claim on " + vassalFactionMKey + " (0 = none, 0.5 = weak, 1 = strong)")
		{
			Error.Assert(masterFactionMKey != null);
			Error.Assert(vassalFactionMKey != null);

			MasterFactionMKey = masterFactionMKey;
			VassalFactionMKey = vassalFactionMKey;
		}

		public override float GetValue(Dictionary<string, object> context)
		{
			Faction masterFaction = context.GetFaction(MasterFactionMKey);
			Faction vassalFaction = context.GetFaction(VassalFactionMKey);

			// Unlike the character-based claim nodes, there is no null check here, so the master
			// faction must carry a FactionClaims component.
			FactionClaims masterClaims = masterFaction.Get<Simulation.Claims.Components.FactionClaims>();

			ClaimStrength masterClaimStrength = masterClaims.GetMasterAsMasterClaimStrength(vassalFaction);
			// For example, a Weak result returns 0.5, and any strength other than None or Weak
			// falls through to 1.
			if (masterClaimStrength == ClaimStrength.None)
				return 0;
			else if (masterClaimStrength == ClaimStrength.Weak)
				return 0.5f;
			else
				return 1;
		}
	}
}
