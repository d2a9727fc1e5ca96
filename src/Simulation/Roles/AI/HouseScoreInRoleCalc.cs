/*
 * Exposes one house's score in a single role as a calculation-tree value: the house is looked up
 * in the evaluation context by its key, and its HouseAreaScores role score is divided by 100 and
 * capped at 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles.AI
{
    class HouseScoreInRoleCalc : CalculationNode
    {
        private readonly string HouseMKey;
        private readonly HouseRole Role;

        public HouseScoreInRoleCalc(Game game, string houseMKey, HouseRole role)
            : base()
        {
            HouseMKey = houseMKey;
            Role = role;
        }

        public override LazyText GetName(Dictionary<string, object> context)
        {
            return LazyText.Get(context.GetHouse(HouseMKey), " " + Role.ToString() + " score [0,1]");
        }

        public override float GetValue(Dictionary<string, object> context)
        {
            House house = context.GetHouse(HouseMKey);
            if (house == null)
            {
                // A house missing from the context scores 0 instead of failing.
                return 0;
            }
            // Only an upper cap of 1 is applied, so a role score above 100 saturates and nothing
            // here raises a negative score to 0.
            return Math.Min(1, house.Get<HouseAreaScores>().GetRoleScore(Role) / 100);
        }
    }
}
