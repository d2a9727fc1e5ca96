/*
 * Scores the character stored under a context key by its highest bonus-adjusted skill level across
 * all roles, scaled into [0, 1] by a registered maximum parameter.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Roles.AI
{
    internal class BestSkillLevelHeuristic : CalculationNode
    {
        private readonly string CharMKey;
        private RolesDom Roles;
        /// <summary>
        /// Divisor that turns skill levels into scores; the constructor sets it to 70 and registers
        /// it with AddParams.
        /// </summary>
        private CalcParam MaxSkillLevel = new CalcParam("MaxSkillLevel");

        public BestSkillLevelHeuristic(Game game, string charMKey) : base("Best skill Level of " + charMKey)
        {
            Roles = game.Domains.Get<RolesDom>();
            CharMKey = charMKey;
            MaxSkillLevel.Value = 70;
            AddParams(MaxSkillLevel);
        }

        public override float GetValue(Dictionary<string, object> context)
        {
            // Stays 0 when the context has no such character or it has no CharacterRoles
            // component, so the score is then 0.
            float highest = 0;

            var character = context.GetCharacter(CharMKey);
            if (character != null)
            {
                var skillCalculator = character.Get<CharacterRoles>();
                if (skillCalculator != null)
                {
                    var roles = RolesDom.GetRoles();
                    for (int i = 0; i < roles.Count; i++)
                    {
                        var skill = skillCalculator.GetSkillLevel(roles[i]);
                        if (skill > highest)
                            highest = skill;
                    }
                }
            }
            // Capped at 1. With the divisor at 70, a best skill of 35 scores 0.5, and any skill of
            // 70 or more scores 1.
            return Math.Min(1, highest / MaxSkillLevel.Value);
        }
    }
}
