/*
 * An AI decision subtree for personally murdering someone in the same place. An outer probability
 * node wraps a loop over the living known characters who share the actor's location. The loop
 * binds each one as TargetCharacter and, through a further probability node, tries a MurderAction
 * against it. The context must already hold the acting character under the key Actor. The
 * utilities are built once, when each node is constructed, from calculation-tree heuristics.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Hubris.AI;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Character = Telmetra.StarDynasties.Engine.Character;

namespace Telmetra.StarDynasties.Engine.MurderSys
{
    internal class ConsiderMurderingSomeonePersonal : ProbabilityNode
    {
        public ConsiderMurderingSomeonePersonal(Game game) : base(game, new ConsiderMurderingEachColocatedCharacter(game))
        {
        }
    }

    internal class ConsiderMurderingEachColocatedCharacter : ForEachSequenceNode<Character>
    {
        /// <summary>
        /// The loop writes the key TargetCharacter, and the inner action and its utility terms read
        /// that same key.
        /// </summary>
        public ConsiderMurderingEachColocatedCharacter(Game game) : base(game, "TargetCharacter", new ProbabilityNode(game, new MurderSpecificSomeone(game)))
        {
            CoreDom coreDom = Game.Domains.Get<CoreDom>();
            // The loop's utility is built from a mean time of two years converted to ticks. When
            // the actor has a master in the core traversal, the factor comes from the rubberband
            // calculation mapped with endpoints 0, 1 to 1, 2. Otherwise the factor is the constant
            // 1.
            Utility = new Heuristics.ProbFromMTTH((float)TimeDom.YearsToTicks(2),
                new IfThenElse((c) => { return coreDom.Traversal.GetMaster(c.GetCharacter("Actor")) != null;},
                    new LinearMap(new RubberbandCalc(Game, "Actor"), 0, 1, 1, 2),
                    new ConstantValue(1)));
        }

        protected override IEnumerable<Character> GetElements(Dictionary<string, object> context)
        {
            Character actor = context.GetCharacter("Actor");
            // Dead characters and characters elsewhere are filtered out. An empty known list
            // yields no targets, so nothing is attempted.
            return actor.KnownCharacterList.Where(c => c.IsAlive() && c.Location == actor.Location);
        }

        private class MurderSpecificSomeone : ActionIfPossibleNode
        {
            /// <summary>
            /// A new MurderAction is built from the context each time, so it uses the current Actor
            /// and TargetCharacter bindings.
            /// </summary>
            public MurderSpecificSomeone(Game game) : base(game, c => new MurderAction(game,
                c.GetCharacter("Actor"), c.GetCharacter("TargetCharacter")))
            {
                MurderDom murderDom = Game.Domains.Get<MurderDom>();
                // The score starts from a constant 2.0 and combines trait, risk, motive, approval
                // and kinship terms. The risk term multiplies the chance of being caught (one
                // minus the not-caught estimate) by a clamped political-comfort value, so a low
                // chance of being caught pulls that term toward zero.
                Utility =
                    new MostlyDeterministic(
                        new ConstantValue(2.0f),
                        new ThreePointMap(new HasTrait<Cowardly>(Game, "Actor"), -1, 0, 1, -0.25f, 0, 0.5f),
                        new LinearMap(new HasTrait<Cruel>(Game, "Actor"), -1, 1, 0.5f, -0.5f),
                        new Multiply(
                            new OneMinusX(new ProbNotGettingCaughtMurdering(Game, "Actor", "TargetCharacter")),
                            new LinearMapClamp(new FactorPoliticalComfortHeuristic(Game, new AdjMoralStrength(Game, murderDom.MurderCrime, "Actor", "TargetCharacter"), "Actor", null, -0.2f, 0.2f, 0.6f, 3f, 1f, 0.25f), -10, 0, 20, 0)),
                        new LinearMap(murderDom.GetHasEliminationMotiveCheck("Actor", "TargetCharacter"), 0, 1, 0, -1),
                        new ThreePointMapClamp(new AdjApprovalTo(Game, "Actor", "TargetCharacter"), -1, 0, 1, -2.5f, 0, 2.5f),
                        new ThreePointMapClamp(new ApprovalTo(Game, "TargetCharacter", "Actor"), -1, -0.5f, 1, -1, -0.25f, 0.5f),
                        new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "TargetCharacter"), 0, 0.85f, 0, 0.5f)
                        );
            }
        }
    }
}
