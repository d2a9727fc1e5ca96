/*
 * Calculation-tree node that scores whether an elimination motive exists between two characters.
 * It reads both characters from the evaluation context under the keys given at construction and
 * asks the tester. It yields 1 when the tester reports a motive and 0 otherwise, and the node's
 * name is taken from the tester's runtime type name.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.MurderSys;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.MurderSys.AI
{
    internal class EliminationMotiveCalculation : CalculationNode
    {
        private readonly string CharMKey;
        private readonly string TargetCharMKey;
        private readonly IEliminationMotiveTester Tester;
        public EliminationMotiveCalculation(Game game, string charMKey, string targetCharMKey, IEliminationMotiveTester tester)
            : base(game, tester.GetType().Name)
        {
            CharMKey = charMKey;
            TargetCharMKey = targetCharMKey;
            Tester = tester;
        }

        /// <summary>
        /// The result is binary: a tester returning false gives 0, never a fraction.
        /// </summary>
        public override float GetValue(Dictionary<string, object> context)
        {
            Character character = context.GetCharacter(CharMKey);
            Character targetCharacter = context.GetCharacter(TargetCharMKey);
            if (!Tester.HasEliminationMotive(character, targetCharacter))
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
    }
}
