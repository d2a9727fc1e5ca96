/*
 * Exposes a star system's count of functional installations as an AI calculation value. The
 * display name and the value both look up the same star system in the evaluation context, under
 * the key held in StarSystemMKey.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Installations;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.AI.Calculations
{
    internal class NumInstallationsCalc : CalculationNode
    {
        /// <summary>
        /// Context key for the star system, which defaults to "Actor" when the constructor is given
        /// none.
        /// </summary>
        private string StarSystemMKey;

        public NumInstallationsCalc(Game game, string starSystemMKey = "Actor") : base()
        {
            StarSystemMKey = starSystemMKey;
        }

        public override LazyText GetName(Dictionary<string, object> context)
        {
            return LazyText.Get("Functional Installations of ", context.GetStarSystem(StarSystemMKey));
        }

        public override float GetValue(Dictionary<string, object> context)
        {
            return context.GetStarSystem(StarSystemMKey).Get<StarInstallations>().NumFunctionalInstallations;
        }
    }
}
