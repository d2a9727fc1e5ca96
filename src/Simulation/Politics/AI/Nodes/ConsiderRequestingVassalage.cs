/*
 * Decides whether a character sends a vassalage request to each faction near its own faction. The
 * outer sequence places every nearby faction under "TargetFaction" and wraps a single
 * vassalage-request action in a probability node. The action's utility has the same shape as the
 * surrender decision: a summed score raised to the fifth power and passed to ProbFromMTTH. Its
 * time term, however, counts only earlier vassalage requests, over a longer window.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Nodes
{
    using System.Collections.Generic;
    using Actions;
    using Combat.AI;
    using Telmetra.StarDynasties.Engine.AI.ActionTree;
    using Telmetra.StarDynasties.Engine.AI.CalculationTree;
    using Telmetra.StarDynasties.Engine.Simulation.Core;
    using Telmetra.StarDynasties.Engine.Simulation.Core.AI;
    using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
    using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
    using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
    using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
    using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;

    /// <summary>
    /// The character will consider requesting someone become a vassal of their faction, from any nearby faction.
    /// </summary>
    internal class ConsiderRequestingVassalage : ForEachSequenceNode<Faction>
    {
        /// <summary>
        /// Every target receives the same constant utility 1. The per-target action only runs
        /// through the probability node built here.
        /// </summary>
        public ConsiderRequestingVassalage(Game game)
            : base(game, new ConstantValue(1), "TargetFaction", new ProbabilityNode(game, new RequestToSpecificFaction(game)))
        {
        }

        /// <summary>
        /// Only the actor's own faction must be sovereign, otherwise nothing is yielded. Unlike the
        /// surrender decision, the nearby factions themselves are not filtered by sovereignty.
        /// </summary>
        protected override IEnumerable<Faction> GetElements(Dictionary<string, object> context)
        {
            Faction actorFaction = context.GetFaction("Actor");
            if (actorFaction.IsSovereign())
            {
                FactionPoliticalProximity prox = actorFaction.Get<FactionPoliticalProximity>();
                foreach (Faction f in prox.NearbyFactions)
                {
                    yield return f;
                }
            }
        }

        private class RequestToSpecificFaction : ActionIfPossibleNode
        {
            /// <summary>
            /// The factory builds a new RequestVassalageAction from the current "Actor" character
            /// and "TargetFaction" faction each time it is invoked.
            /// </summary>
            public RequestToSpecificFaction(Game game)
                : base(
                    game,
                    context =>
                    new RequestVassalageAction(game, context.GetCharacter("Actor"), context.GetFaction("TargetFaction")))
            {
                // The score terms and constants match the surrender decision, except for the last
                // term. YearsSinceLastAction compares history against a prototype request built
                // from the same actor and target, and its year count is mapped through bounds 0
                // and 4 onto outputs 2 and 0, rather than 0 and 3. For example, if every term
                // after the base 1.5 is zero, the value passed to ProbFromMTTH is 1.5^5 ≈ 7.6.
                this.Utility = new Heuristics.ProbFromMTTH(
                    2,
                    250,
                    new Power(
                        new Sum(
                            new ConstantValue(1.5f),
                            new ThreePointMapClamp(
                                new AdjSumMutualApprovals(this.Game, "Actor", "TargetFaction"),
                        -2,
                        0,
                        2,
                        -1,
                        0,
                        0),
                            new LinearMapClamp(
                                new AdjKinshipFactor(this.Game, "Actor", "TargetFaction", false),
                        0,
                        0.85f,
                        0,
                        -1),
                            new LinearMap(
                                new HasTrait<Greedy>(this.Game, "Actor"),
                        -1,
                        1,
                        0.3f,
                        -0.3f),
                            new LinearMap(new HasTrait<Proud>(this.Game, "Actor"), -1, 1, 0.3f, -0.3f),
                            new LinearMap(new HasTrait<Brave>(this.Game, "Actor"), -1, 1, 0.3f, -0.3f),
                            new ThreePointMapClamp(
                                new CalcPWC(
                                    this.Game,
                                    new Military.AI.MedianKnownSovereignStrength(this.Game, true),
                                    new Military.AI.DomainMilitaryStrength(this.Game, "TargetFaction")),
                                0,
                                0.6f,
                                1.0f,
                                2,
                                0,
                                -1),
                            new ThreePointMapClamp(
                                new CalcPWC(
                                    this.Game,
                                    new Military.AI.DomainMilitaryStrength(this.Game, "Actor"),
                                    new Military.AI.DomainMilitaryStrength(this.Game, "TargetFaction")),
                                0,
                                0.7f,
                                1.0f,
                                2,
                                0,
                                -1),
                            new LinearMapClamp(
                                new Heuristics.YearsSinceLastAction(
                                    context =>
                                    new RequestVassalageAction(
                                        game,
                                        context.GetCharacter("Actor"),
                                        context.GetFaction("TargetFaction")),
                                    false),
                                0,
                                4,
                                2,
                                0)),
                        new ConstantValue(5)));
            }
        }
    }
}
