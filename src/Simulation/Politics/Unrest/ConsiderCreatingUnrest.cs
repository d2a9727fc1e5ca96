/*
 * Lets an AI actor consider stirring unrest in foreign star systems. The outer selector takes the
 * home system of each house the actor's house has sent an ambassador to. It stores that system in
 * the context under "TargetSystem" and passes it through a probability node to the nested action
 * node. That node scores a CreateUnrestActionType for the "Actor" character against the system,
 * using one of two weighted sums chosen by whether the target's house is leading.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Unrest
{
    using System.Collections.Generic;
    using System.Linq;
    using Telmetra.StarDynasties.Engine.AI.ActionTree;
    using Telmetra.StarDynasties.Engine.AI.CalculationTree;
    using Telmetra.StarDynasties.Engine.Politics.AI;
    using Telmetra.StarDynasties.Engine.Simulation.Core;
    using Telmetra.StarDynasties.Engine.Simulation.EconomySys.MoneyPrudency;
    using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
    using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.AI;
    using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
    using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
    using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
    using Politics.AI;
    using SystemRebellion;

    internal class ConsiderCreatingUnrest : ForEachUtilitySelectorNode<StarSystem>
    {
        public ConsiderCreatingUnrest(Game game)
            : base(game, "TargetSystem", new ProbabilityNode(game, new ConsiderCreatingUnrestOnSpecificSystem(game)), ExecutionState.Success)
        {
            // Fixed utility for the selector itself; differences between candidate systems come
            // only from the nested node's Utility.
            Utility = new ConstantValue(.5f);
        }
        /// <summary>
        /// Candidates come only from houses that hold one of our ambassadors, so a house that has
        /// sent none yields an empty sequence and no system is scored.
        /// </summary>
        protected override IEnumerable<StarSystem> GetElements(Dictionary<string, object> context)
        {
            return context.GetHouse("Actor").Get<Engine.DiplomacySys.HouseDiplomacy>()
                    .HousesToWhichAmbassadorSent.Select(x => x.HomeSystem);
        }

        private class ConsiderCreatingUnrestOnSpecificSystem : ActionIfPossibleNode
        {
            #region Constructors and Destructors

            /// <summary>
            /// The factory reads "TargetSystem" from the context, so this node only has a target
            /// while the outer loop has filled that key.
            /// </summary>
            public ConsiderCreatingUnrestOnSpecificSystem(Game game)
                : base(
                    game,
                    c => new CreateUnrestActionType(game, c.GetCharacter("Actor"), c.GetStarSystem("TargetSystem")))
            {
                // Fetched once and captured by both "Prob of Failure" lambdas. Each takes one
                // minus the chance that the culprit stays undiscovered and multiplies it into the
                // mapped moral comfort term, so the moral cost counts only as far as exposure is
                // likely. An undiscovered chance of 0.8 leaves 0.2 of the term, and 1.0 removes it
                // entirely.
                UnrestDom unrestDom = Game.Domains.Get<UnrestDom>();

                // The first sum is used when the target's house is leading and the second
                // otherwise. Both share the political stance, rebellion risk, exposure-weighted
                // morality, Cruel trait and money prudency terms. The second also adds a constant
                // 0.5, a nearby-system term and a mutual approval term. The money prudency input
                // is the money part of CreateUnrestActionType's own cost, so the AI weighs the
                // same amount the action charges.
                Utility = new IfThenElse(
                    "Handle By Ruler / Leader",
                    c => c.GetHouse("TargetSystem").IsLeading(),
                    new ProbNonLinearSum(
                        "Target Leader Calculation",
                        1f,
                        25f,
                        2f,
                        new ThreePointMapClamp(new PoliticalStanceCalc(Game, "Actor", "TargetSystem"), -1f, -.35f, .35f, 0f, 1, 10), // Likes them much more
                        new LinearMapClamp(new RebellionRiskCalc(Game, "TargetSystem"), 0f, .2f,  0f, -2), // Likes it better if the their is high rebellion risk
                        new Multiply(new GetValueCalc("Prob of Failure",
                            (c) =>
                                1 - unrestDom.GetCreateUnrestCulpritUndiscoveredProb(c.GetStarSystem("TargetSystem"),
                                    c.GetCharacter("Actor"))),
                            new LinearMapClamp(
                                new FactorPoliticalComfortHeuristic(Game,
                                    new AdjMoralStrength(Game, unrestDom.CreatedUnrestCrime, "Actor", "TargetSystem"), "Actor", null, -.2f, .2f, .6f, 3f, 1f, .25f),
                                -10f, 0, 20f, 0)),
                        new ThreePointMapClamp(new HasTrait<Cruel>(Game, "Actor"), -1f, 0f, 1f, .125f, 0f, -.125f),
                        new ThreePointMapClamp(new MoneyPrudency(Game, CreateUnrestActionType.MoneyCost.Money), -1f, 0f, 1f, 0f, 1, 2)),

                    new ProbNonLinearSum(
                        "Target Ruler Calculation",
                        1f, // How likely adjacency affects their choice
                        25f,
                        2f, // The more the influence, more likely to focus on influence,
                        new ConstantValue(.5f),
                        new ThreePointMapClamp(new PoliticalStanceCalc(Game, "Actor", "TargetSystem"), -1f, -.35f, .35f, 0f, 1, 10), // Likes them much more
                        new LinearMap(new IsNearbySystemCalc("Actor", "TargetSystem"), 0f, 1f,  10f, 0f), // Adjacent Likes them much more
                        new ThreePointMapClamp(new AdjSumMutualApprovals(Game, "Actor", "TargetSystem"), -2, 0f, 2f, -1f, 0f, 1f), // Friendliness greatly effects the utility

                        new LinearMapClamp(new RebellionRiskCalc(Game, "TargetSystem"), 0f, .2f,  0f, -2), // Likes it better if the their is high rebellion risk

                        new Multiply(new GetValueCalc("Prob of Failure",
                            (c) =>
                                1 - unrestDom.GetCreateUnrestCulpritUndiscoveredProb(c.GetStarSystem("TargetSystem"),
                                    c.GetCharacter("Actor"))),
                            new LinearMapClamp(
                                new FactorPoliticalComfortHeuristic(Game,
                                    new AdjMoralStrength(Game, unrestDom.CreatedUnrestCrime, "Actor", "TargetSystem"), "Actor", null, -.2f, .2f, .6f, 3f, 1f, .25f),
                                -10f, 0, 20f, 0)),
                        new ThreePointMapClamp(new HasTrait<Cruel>(Game, "Actor"), -1f, 0f, 1f, .125f, 0f, -.125f),
                        new ThreePointMapClamp(new MoneyPrudency(Game, CreateUnrestActionType.MoneyCost.Money), -1f, 0f, 1f, 0f, 1, 2)));
            }

            #endregion
        }
    }
}
