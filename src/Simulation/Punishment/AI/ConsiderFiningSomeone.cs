/*
 * AI action-tree branch that may make an actor fine one of its faction's vassals. An outer
 * probability node wraps a loop over the actor faction's current vassals. Each vassal is bound
 * under "TargetVassal" and passed to a per-vassal probability node. That node tries a
 * LevyFineAction from "Actor" to "TargetVassal". Both levels score themselves with ProbFromMTTH(1,
 * 150, ...) over a sum of mapped calculations passed to Power with 5.
 */
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Punishment.AI
{
    class ConsiderFiningSomeone : ProbabilityNode
    {
        public ConsiderFiningSomeone(Game game) : base(game,
            new ConsiderFiningEachCharacter(game))
        {

        }

        private class ConsiderFiningEachCharacter : ForEachSequenceNode<Character>
        {
            /// <summary>
            /// The key "TargetVassal" is the context name the inner action and its heuristics read
            /// back for each element.
            /// </summary>
            public ConsiderFiningEachCharacter(Game game) : base(game, "TargetVassal", new ProbabilityNode(game, new FineSpecificVassal(game)))
            {
                // The loop-level terms look at the actor's rubberband value, Greedy trait, median
                // vassal approval, money prudency for a small money cost and infrastructure level.
                // They are summed and passed to Power with the constant 5.
                Utility = new Heuristics.ProbFromMTTH(1, 150, new Power(new Sum(
                    new LinearMapClamp(new Simulation.Hubris.AI.RubberbandCalc(Game, "Actor"), 0, 1.0f, 0.0f, 0.5f),
                    new LinearMap(new Simulation.Traits.AI.HasTrait<Simulation.Traits.Core.Greedy>(Game, "Actor"), -1, 1, 0.2f, -0.2f),
                    new ThreePointMap(new Simulation.Politics.AI.MedianVassalApproval(Game), -0.2f, 0.2f, 0.6f, 3f, 1.5f, 0f),
                    new ThreePointMapClamp(new Simulation.EconomySys.MoneyPrudency.MoneyPrudency(Game, Engine.Actions.Cost.Money_Small.Money), -1, 0, 1, 0.5f, 0, -0.25f),
                    new ThreePointMapClamp(new Simulation.EconomySys.AI.Calculations.InfrastructureLevelCalc(Game, "Actor"), 1, 3, 5, -2, -1, 0)
                    ), new ConstantValue(5)));
            }

            protected override System.Collections.Generic.IEnumerable<Character> GetElements(System.Collections.Generic.Dictionary<string, object> context)
            {
                // The faction is looked up from the "Actor" entry, so the context must already
                // hold it before elements are requested.
                var faction = context.GetFaction("Actor");
                return faction.GetAllCurrentVassals();
            }
        }

        private class FineSpecificVassal : ActionIfPossibleNode
        {
            private readonly Engine.Punishment.PunishmentDom PunishmentDom;

            public FineSpecificVassal(Game game) : base(game,
                (c) => new Simulation.Punishment.Actions.LevyFineAction(game, c.GetCharacter("Actor"), c.GetCharacter("TargetVassal")))
            {
                // Assigned before Utility is built, because the moral-strength term reads
                // PunishmentDom.LevyFine.LevyFineCrime.
                PunishmentDom = Game.Domains.Get<Engine.Punishment.PunishmentDom>();

                // The per-vassal sum starts from a named constant of 1. It adds terms for the
                // actor's adjusted approval and kinship toward the vassal, the actor's
                // infrastructure level, the years since the same fine was last levied on that
                // vassal, adjusted moral strength and political approval.
                Utility = new Heuristics.ProbFromMTTH(1, 150, new Power(new Sum(
                    new ConstantValue("Base", 1),
                    new ThreePointMapClamp(new Simulation.Relationships.AI.AdjApprovalTo(Game, "Actor", "TargetVassal"), -1, 0, 1, -1, 0, 2),
                    new LinearMapClamp(new Simulation.Kinship.AI.AdjKinshipFactor(Game, "Actor", "TargetVassal", false), 0, 0.85f, 0, 1),
                    new LinearMapClamp(new Simulation.EconomySys.AI.Calculations.InfrastructureLevelCalc(Game, "Actor"), 1, 3, -1, 0),
                    new LinearMapClamp(new Heuristics.YearsSinceLastAction((c) => new Simulation.Punishment.Actions.LevyFineAction(Game, c.GetCharacter("Actor"), c.GetCharacter("TargetVassal")), false), 0, 2, 1, 0),
                    new LinearMapClamp(new Simulation.Morality.AI.AdjMoralStrength(Game, PunishmentDom.LevyFine.LevyFineCrime, "Actor", "TargetVassal"), -1, 0, 1, 0),
                    new Engine.Politics.AI.PoliticalApprovalHeuristic(Game, "Actor", "TargetVassal")
                    ), new ConstantValue(5)));
            }
        }
    }
}
