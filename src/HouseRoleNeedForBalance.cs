namespace Telmetra.StarDynasties.Engine
{
    using Telmetra.StarDynasties.Engine.AI.CalculationTree;
    using Telmetra.StarDynasties.Engine.Simulation.Core;
    using Telmetra.StarDynasties.Engine.Simulation.Roles;
    using System.Collections.Generic;

    // How much does the role need balancing out, 0 is the best role, 1 is a role that's not staffed (as opposed to having a member of an excellent house with low acumen)
    internal class HouseRoleNeedForBalance : CalculationNode
    {
        private readonly string HouseMKey;
        private readonly string RoleKey;

        private RolesDom Roles;

        public HouseRoleNeedForBalance(Game game, string houseMKey, string roleKey) : base("Need of house '" + houseMKey + "' in role '" + roleKey + "' to balance out with other roles (0: best role .. 1: unstaffed role)")
        {
            Roles = game.Domains.Get<RolesDom>();
            HouseMKey = houseMKey;
            RoleKey = roleKey;
        }

        public override float GetValue(Dictionary<string, object> context)
        {
            House house = context.GetHouse(HouseMKey);
            // The loop assumes at least one role exists; with none, max stays float.MinValue.
            float max = float.MinValue;

            foreach (HouseRole role in RolesDom.GetRoles())
            {
                max = System.Math.Max(max, house.Get<HouseAreaScores>().GetRoleScore(role));
            }

            HouseRole considered = (HouseRole)context[RoleKey];

            // The considered role's score is divided by the house's best role score. If the best
            // role scores 8 and this one scores 6, the result is 1 - 6/8 = 0.25. A best score of 0
            // makes the division undefined.
            return 1 - (context.GetHouse(HouseMKey).Get<HouseAreaScores>().GetRoleScore(considered) / max);
        }
    }
}
