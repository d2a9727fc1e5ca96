/*
 * Scores how well a character fits a house, as a node in an AI calculation tree. It finds the role
 * where the character's skill level is highest, then ranks that role among all roles by the
 * house's role score. It multiplies the skill, the rank and two tunable parameters registered
 * through AddParams.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles.AI
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Core;
	using Telmetra.StarDynasties.Engine.AI.CalculationTree;
	using Roles;

	internal class SkillsetFitHeuristic : CalculationNode
	{
		private RolesDom Roles;
		private string CharMKey;
		private string HouseMKey;

		private CalcParam MaxSkillLevelMultiplier = new CalcParam("MaxSkillLevelMultiplier");
		private CalcParam RoleNeedMultiplier = new CalcParam("RoleNeedMultiplier");

		public SkillsetFitHeuristic(Game game, string charMKey, string houseMKey)
			: base(string.Format("Skillset fit of {0} for {1}", charMKey, houseMKey))
		{
			this.Roles = game.Domains.Get<RolesDom>();
			this.CharMKey = charMKey;
			this.HouseMKey = houseMKey;

			MaxSkillLevelMultiplier.Value = 0.01f;
			RoleNeedMultiplier.Value = 0.2f;
			AddParams(MaxSkillLevelMultiplier, RoleNeedMultiplier);
		}

		public override float GetValue(Dictionary<string, object> context)
		{
			Character character = context.GetCharacter(CharMKey);
			House house = context.GetHouse(HouseMKey);

			float charMaxScore = float.MinValue;
			HouseRole bestRole = HouseRole.Administration;
			// Excluding the character keeps the house role scores from counting the person being
			// rated.
			List<Character> exceptionList = new List<Character> { character };
			// Strict greater-than keeps the first role on ties, so equal skills pick the earliest
			// role in HouseRole order.
			foreach (HouseRole role in Enum.GetValues(typeof(HouseRole)))
			{
				float roleScore = character.Get<Telmetra.StarDynasties.Engine.Roles.CharacterRoles>().GetSkillLevel(role);
				if (roleScore > charMaxScore)
				{
					bestRole = role;
					charMaxScore = roleScore;
				}
			}

			// Roles are sorted descending by house score, so the strongest role gets rank 0 and the
			// weakest gets the highest rank.
			int bestRoleRank = Enum.GetValues(typeof(HouseRole))
					.OfType<HouseRole>()
					.Select(r => new { Role = r, Score = house.Get<HouseAreaScores>().GetRoleScore(r, exceptionList) })
					.OrderByDescending(a => a.Score)
					.ToList()
					.FindIndex(a => a.Role == bestRole);

			// Roles where the house scores lower get a higher rank, so a larger result reflects
			// greater need. With the default parameters, skill 50 at rank 2 gives 50 × 0.01 × 3 ×
			// 0.2 = 0.3, while rank 0 gives 0.1.
			return charMaxScore * MaxSkillLevelMultiplier.Value * (bestRoleRank + 1) * RoleNeedMultiplier.Value;
		}
	}
}
