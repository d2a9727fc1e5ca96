/*
 * Supplies the murder system with a motive test that treats two characters as having a reason to
 * eliminate each other when they compete over claims.
 */
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.MurderSys.AI;
using Telmetra.StarDynasties.Engine.Simulation.Claims.AI;
using Telmetra.StarDynasties.Engine.Claims;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.AI
{
	internal class EliminateClaimCompetitorMotive : Simulation.MurderSys.AI.IEliminationMotiveTester
	{
		private readonly ClaimsDom Claims;

		public EliminateClaimCompetitorMotive(Game game)
		{
			// The claims domain is cached at construction, so each test is a single direct query.
			Claims = game.Domains.Get<ClaimsDom>();
		}

		public bool HasEliminationMotive (Character character, Character targetCharacter)
		{
			return Claims.AreClaimCompetitors(character, targetCharacter);
		}
	}
}
