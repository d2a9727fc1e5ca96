/*
 * Gives an AI actor a chance to suppress unrest in its own system, using a probability node that
 * holds one action node building a SuppressUnrestActionType for "Actor".
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Unrest
{
    using Telmetra.StarDynasties.Engine.AI.ActionTree;
    using Telmetra.StarDynasties.Engine.AI.CalculationTree;
    using Telmetra.StarDynasties.Engine.Simulation.Core;
    using SystemRebellion;
    using Telmetra.StarDynasties.Engine.Simulation.EconomySys.MoneyPrudency;

    internal class ConsiderSuppressingUnrest : ProbabilityNode
    {
        public ConsiderSuppressingUnrest(Game game) : base(game)
        {
            // Scored from the rebellion risk read under "Actor", with break points at 0, 0.02 and
            // 0.1, plus money prudency against the action's money cost. The second argument is 25
            // years converted to ticks.
            AddChildNode(new ActionIfPossibleNode(game, new ProbNonLinearSum(1f,
                        TimeDom.YearsToTicks(25),
                        2f,
                        new ThreePointMapClamp(
                            new RebellionRiskCalc(Game, "Actor"),
                            0f,
                            0.02f,
                            0.1f,
                            10,
                            0f,
                            -2),
                        new ThreePointMapClamp(new MoneyPrudency(Game, SuppressUnrestActionType.MoneyCost.Money), -1f, 0f, 1f, 0f, 1, 2)),
                c => new SuppressUnrestActionType(game, c.GetCharacter("Actor"))));
        }
    }
}
