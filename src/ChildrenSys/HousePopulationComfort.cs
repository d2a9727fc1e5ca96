/*
 * Turns the actor's house comfort level into a number from -1 (Terrible) to 1 (Great) for use in
 * AI calculation trees. Other nodes then scale that number with map functions.
 */
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.ChildrenSys
{
    // Calculates how comfortable the house is with children.
    class HousePopulationComfort : CalculationNode
    {
        /// <summary>
        /// The steps are spaced evenly by 0.5. Callers such as the map nodes in the AI trees rely
        /// on these exact endpoints of -1 and 1.
        /// </summary>
        public const float Great   =  1.0f;
        public const float Good    =  0.5f;
        public const float Neutral =  0.0f;
        public const float Bad     = -0.5f;
        public const float Terrible= -1.0f;

        public HousePopulationComfort(Game game)
            : base(game)
        {
        }
    
        /// <summary>
        /// The levels are matched one by one. Any level that is not Great, Good, Neutral or Bad
        /// falls through to Terrible.
        /// </summary>
        public override float GetValue(Dictionary<string, object> context)
        {
            // The house is taken from the "Actor" entry of the context, so that key must hold a
            // character whose house has a HouseChildrenComponent.
            HouseChildrenComponent.HousePopulationComfort comfortLevel = context.GetHouse("Actor").Get<HouseChildrenComponent>().GetPopComfort();

            if (comfortLevel == HouseChildrenComponent.HousePopulationComfort.Great)
            {
                return HousePopulationComfort.Great;
            }
            else if (comfortLevel == HouseChildrenComponent.HousePopulationComfort.Good)
            {
                return HousePopulationComfort.Good;
            }
            else if (comfortLevel == HouseChildrenComponent.HousePopulationComfort.Neutral)
            {
                return HousePopulationComfort.Neutral;
            }
            else if (comfortLevel == HouseChildrenComponent.HousePopulationComfort.Bad)
            {
                return HousePopulationComfort.Bad;
            }
            else
            {
                return HousePopulationComfort.Terrible;
            }
        }
    }
}
