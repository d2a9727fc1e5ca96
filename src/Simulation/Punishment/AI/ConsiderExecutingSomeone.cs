/*
 * Builds the AI decision tree by which a character weighs executing someone present at their own
 * location. The outer probability node wraps a loop over candidates, and GetElements narrows the
 * people present to those the actor may execute. Each candidate is put in the context under
 * TargetCharacter, where ExecuteSpecificSomeone scores the pair with its utility formula and
 * issues an ExecuteAction when possible. Every node reads the acting character from the context
 * key Actor.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Hubris.AI;
using Telmetra.StarDynasties.Engine.MurderSys;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.Punishment;
using Telmetra.StarDynasties.Engine.Roles.AI;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Punishment.Actions;

namespace Telmetra.StarDynasties.Engine.Simulation.Punishment.AI
{
    internal class ConsiderExecutingSomeone : ProbabilityNode
    {
        public ConsiderExecutingSomeone(Game game)
            : base(game, new ConsiderExecutingEachCharacter(game))
        {
        }

        internal class ConsiderExecutingEachCharacter : ForEachSequenceNode<Character>
        {
            private readonly PunishmentDom PunishmentDom;

            /// <summary>
            /// The string TargetCharacter is the context key the loop fills for each element, and
            /// ExecuteSpecificSomeone reads the target back from that same key, so the two must
            /// match.
            /// </summary>
            public ConsiderExecutingEachCharacter(Game game)
                : base(
                    game, new ConstantValue(0.5f), "TargetCharacter",
                    new ProbabilityNode(game, new ExecuteSpecificSomeone(game)))
            {
                PunishmentDom = Game.Domains.Get<PunishmentDom>();
            }

            protected override IEnumerable<Character> GetElements(Dictionary<string, object> context)
            {
                // The context must hold a Character under Actor; the as cast yields null
                // otherwise, and the Location access below would then throw.
                var actor = context["Actor"] as Character;
                // Only characters at the actor's location that pass CanExecute reach the child
                // nodes, so an empty location or no valid target gives no elements.
                return actor.Location.LocatedCharacterList.Where(c => PunishmentDom.ExecuteCharacter.CanExecute(actor, c));
            }

            internal class ExecuteSpecificSomeone : ActionIfPossibleNode
            {
                public ExecuteSpecificSomeone(Game game)
                    : base(
                        game, c => new ExecuteAction(game, c.GetCharacter("Actor"), c.GetCharacter("TargetCharacter")))
                {
                    var coreDom = Game.Domains.Get<CoreDom>();
                    var murderDom = Game.Domains.Get<MurderDom>();
                    // Utility doubles the ProbNonLinearSum of nine terms; each map takes its
                    // input, then input points, then matching output points. The Cruel check goes
                    // from -1..1 to 0.25..-0.25, and the actor's approval of the target goes from
                    // -1, 0, 1 to -2.5, 0, 2.5, so an approval of 0.5 gives 1.25. An elimination
                    // motive maps 0..1 to 0..-1. A target in the actor's own house adds best skill
                    // mapped from 0.25..1 to 0..1; any other house adds 0.
                    Utility = new Multiply(
                        2.0f,
                        new ProbNonLinearSum(
                            1.0f, TimeDom.YearsToTicks(25), 2.0f,
                            new ConstantValue(1.75f),
                            new LinearMap(new HasTrait<Cruel>(Game, "Actor"), -1.0f, 1.0f, 0.25f, -0.25f),
                            new LinearMapClamp(new RubberbandCalc(Game, "Actor", true), 0, 1, 0.0f, 0.5f),
                            new LinearMapClamp(
                                new FactorPoliticalComfortHeuristic(
                                    Game, new AdjMoralStrength(Game, murderDom.MurderCrime, "Actor", "TargetCharacter"), "Actor",
                                    null, -0.2f, 0.2f, 0.6f, 3.0f, 1.0f, 0.25f), -10.0f, 0.0f, 20.0f, 0.0f),
                            new ThreePointMapClamp(new AdjApprovalTo(Game, "Actor", "TargetCharacter"), -1.0f, 0.0f, 1.0f, -2.5f, 0.0f, 2.5f),
                            new ThreePointMapClamp(
                                new ApprovalTo(Game, "TargetCharacter", "Actor"), -1.0f, -0.5f, 1f, -2.5f, -0.5f, 1f),
                            new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "TargetCharacter"), 0.0f, 0.85f, 0.0f, 1.0f),
                            new LinearMap(
                                Game.Domains.Get<MurderDom>().GetHasEliminationMotiveCheck("Actor", "TargetCharacter"),
                                0.0f, 1.0f, 0.0f, -1.0f),
                            new IfThenElse(
                                c => c.GetHouse("TargetCharacter") == c.GetHouse("Actor"),
                                new LinearMapClamp(
                                    "In My House",
                                    new BestSkillLevelHeuristic(game, "TargetCharacter"), 
                                    0.25f, 1.0f, 0f, 1f),
                                new ConstantValue("In Other House", 0))));
                }
            }
        }
    }
}
