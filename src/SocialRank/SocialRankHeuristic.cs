/*
 * Turns a character's cached social rank into a utility between 0 and 1 for AI calculation trees.
 * The steps are 0.25 per rank, from Insignificant at 0 to High at 0.75. The character is found in
 * the context under the key given at construction.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.SocialRank;
using Telmetra.StarDynasties.Engine.Simulation.SocialRank.Components;

namespace Telmetra.StarDynasties.Engine.SocialRank
{
	class SocialRankHeuristic : CalculationNode
	{
		private readonly string CharMKey;

		private SocialRankDom SocialRank;
		public SocialRankHeuristic(Game game, string charMKey)
			: base("Social Rank of " + charMKey)
		{
			SocialRank = game.Domains.Get<SocialRankDom>();
			CharMKey = charMKey;
		}
		public override float GetValue(Dictionary<string, object> context)
		{
			// The cached rank on CharacterSocialRank is read here, not recomputed through the
			// calculator.
			var rank = context.GetCharacter(CharMKey).Get<CharacterSocialRank>().Rank;
			if (rank == Rank.Insignificant)
			{
				return 0f;
			}
			else if (rank == Rank.Low)
			{
				return 0.25f;
			}
			else if (rank == Rank.Medium)
			{
				return 0.5f;
			}
			else if (rank == Rank.High)
			{
				return 0.75f;
			}
			else
			{
				// Highest, and any value not matched above, scores 1.
				return 1f;
			}
		}
	}
}
