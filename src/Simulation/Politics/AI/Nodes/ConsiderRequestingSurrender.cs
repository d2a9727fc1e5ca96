/*
 * Decides whether a character demands surrender or vassalage from neighbouring sovereign factions.
 * The outer sequence walks the sovereign factions near the actor's faction and places each under
 * "TargetFaction". It wraps the per-faction decision in a probability node. That decision's
 * utility comes from ProbFromMTTH over a summed score raised to the fifth power, built from
 * approvals, kinship, three traits, relative military strength and time since the last request.
 * When the decision proceeds, it chooses between two action leaves: vassalage, weighted by the
 * target's domain size, and surrender, weighted by a constant 2.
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
    /// The character will consider requesting surrender from any nearby faction.
    /// </summary>
    internal class ConsiderRequestingSurrender : ForEachSequenceNode<Faction>
    {
        /// <summary>
        /// The sequence's utility is the constant 1, so it does not vary with the actor or any
        /// target.
        /// </summary>
        public ConsiderRequestingSurrender(Game game)
            : base(game, new ConstantValue(1), "TargetFaction", new ProbabilityNode(game, new RequestToSpecificFaction(game)))
        {
        }

        /// <summary>
        /// Elements are yielded lazily. Nothing is produced unless the actor's faction is
        /// sovereign, and then only nearby factions that are themselves sovereign, in the proximity
        /// component's order.
        /// </summary>
        protected override IEnumerable<Faction> GetElements(Dictionary<string, object> context)
        {
            Faction actorFaction = context.GetFaction("Actor");
            if (actorFaction.IsSovereign())
            {
                FactionPoliticalProximity prox = actorFaction.Get<FactionPoliticalProximity>();
                foreach (Faction f in prox.NearbyFactions)
                {
                    if (f.IsSovereign())
                    {
                        yield return f;
                    }
                }
            }
        }

        private class RequestToSpecificFaction : UtilitySelectorNode
        {
            public RequestToSpecificFaction(Game game)
                : base(game, null)
            {
                // The Sum starts at 1.5 and each further term shifts it. The approval term uses
                // points −2, 0, 2 with outputs −1, 0, 0. Kinship is mapped from 0..0.85 onto
                // 0..−1. Each trait term maps −1..1 onto 0.3..−0.3. Two strength comparisons pit
                // median known sovereign strength, and the actor's own strength, against the
                // target's. The total is raised to the fifth power before ProbFromMTTH receives it
                // with 2 and 250. A sum of 1.5 becomes about 7.6, while a sum of 2 becomes 32, so
                // small shifts in the score change the outcome sharply.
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
                            new LinearMapClamp(new AdjKinshipFactor(this.Game, "Actor", "TargetFaction", false), 0, 0.85f, 0, -1),
                            new LinearMap(new HasTrait<Greedy>(this.Game, "Actor"), -1, 1, 0.3f, -0.3f),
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
                                new GetValueCalc(
                                    "Years Since Last Request",
                                    context =>
                                    {
                                        // Searches the actor's action history for the latest
                                        // request of either kind aimed at this target, so an
                                        // earlier surrender demand and an earlier vassalage
                                        // request both reset this term. The resulting year count
                                        // is then mapped through bounds 0 and 3 onto outputs 2 and
                                        // 0.
                                        Character actor = context.GetCharacter("Actor");
                                        Faction targetFaction = context.GetFaction("TargetFaction");
                                        return actor.Get<Telmetra.StarDynasties.Engine.AI.CharacterActionHistory>().GetYearsSince(
                                            action =>
                                            {
                                                // Both checks use "as", so any other action type
                                                // gives null and falls through to false. A request
                                                // aimed at a different faction also returns false.
                                                var surrender = action as RequestSurrenderAction;
                                                if (surrender != null && surrender.TargetFaction == targetFaction)
                                                {
                                                    return true;
                                                }

                                                var vassalage = action as RequestVassalageAction;
                                                if (vassalage != null && vassalage.TargetFaction == targetFaction)
                                                {
                                                    return true;
                                                }

                                                return false;
                                            },
                                            false);
                                    }),
                                0,
                                3,
                                2,
                                0)),
                        new ConstantValue(5)));
                // These two leaves are the options the utility selector chooses between once the
                // probability node lets this target through.
                this.AddChildNode(new RequestVassalage(this.Game));
                this.AddChildNode(new RequestSurrender(this.Game));
            }
        }

        private class RequestVassalage : ActionIfPossibleNode
        {
            public RequestVassalage(Game game)
                : base(
                    game,
                    context =>
                    new RequestVassalageAction(game, context.GetCharacter("Actor"), context.GetFaction("TargetFaction")))
            {
                // Multiplying by the constant 1 leaves this utility equal to the target's domain
                // size. A domain size above 2 therefore outweighs the surrender leaf's fixed 2,
                // and one below 2 falls under it.
                this.Utility = new Multiply(
                    new ConstantValue(1), new SizeOfDomainCalc(this.Game, "TargetFaction"));
            }
        }

        private class RequestSurrender : ActionIfPossibleNode
        {
            public RequestSurrender(Game game)
                : base(
                    game,
                    context =>
                    new RequestSurrenderAction(game, context.GetCharacter("Actor"), context.GetFaction("TargetFaction")))
            {
                this.Utility = new ConstantValue(2);
            }
        }
    }
}
