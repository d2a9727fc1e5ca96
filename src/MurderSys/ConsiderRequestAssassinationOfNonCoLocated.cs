/*
 * An AI subtree for asking that a living known character who is not at the actor's location be
 * murdered. An outer probability node wraps a loop whose utility is supplied by the caller, so how
 * often the whole group is considered is set outside this file. The loop binds each candidate as
 * TargetCharacter and tries an AskToMurderAction through an inner probability node. The targets
 * are exactly the characters that the personal-murder loop leaves out for not being colocated.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Hubris.AI;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Roles.AI;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Character = Telmetra.StarDynasties.Engine.Character;

namespace Telmetra.StarDynasties.Engine.MurderSys
{
    internal class ConsiderRequestAssassinationOfNonCoLocated : ProbabilityNode
    {
        /// <summary>
        /// The probUtility passed in becomes the utility of the inner loop, not of this outer node.
        /// </summary>
        public ConsiderRequestAssassinationOfNonCoLocated(Game game, ICalculationNode probUtility) : base(game, new ConsiderRequestAssassinationOfEachNonCoLocated(game, probUtility))
        {
        }

        private class ConsiderRequestAssassinationOfEachNonCoLocated : ForEachSequenceNode<Character>
        {
            public ConsiderRequestAssassinationOfEachNonCoLocated(Game game, ICalculationNode utility) : base(game, utility, "TargetCharacter", new ProbabilityNode(game, new RequestAssassinationOfNonCoLocated(game)))
            {
            }

            protected override IEnumerable<Character> GetElements(Dictionary<string, object> context)
            {
                var actor = context.GetCharacter("Actor");
                // Unequal Location is the complement of the colocated filter, so a living known
                // character lands in exactly one of the two subtrees.
                return actor.KnownCharacterList.Where(c => c.IsAlive() && c.Location != actor.Location);
            }

            private class RequestAssassinationOfNonCoLocated : ActionIfPossibleNode
            {
                public RequestAssassinationOfNonCoLocated(Game game) : base(game, c => new AskToMurderAction(game, c.GetCharacter("Actor"), c.GetCharacter("TargetCharacter")))
                {
                    var murderDom = Game.Domains.Get<MurderDom>();
                    // The utility is ProbFromMTTH with leading arguments 1 and 250, followed by
                    // clamped factors. These cover approval in both directions, the actor's
                    // Cowardly trait, kinship, the target's house Security score together with
                    // moral strength, and the elimination motive check. The security and morality
                    // terms are joined by Multiply, so they act as a single factor.
                    Utility =
                        new Heuristics.ProbFromMTTH(1, 250, 
                            new ThreePointMapClamp(new AdjApprovalTo(Game, "Actor", "TargetCharacter"), -1, -0.2f, 1, 0.5f, 10, 1000),
                            new ThreePointMapClamp(new ApprovalTo(Game, "TargetCharacter", "Actor"),    -1, 0f,  1, 0.5f, 1, 5),
                            new TraitToMultiplier<Cowardly>(Game, "Actor", 2),
                            new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "TargetCharacter"), 0, 0.85f, 1, 4),
                            new Multiply(
                        new LinearMapClamp(new HouseScoreInRoleCalc(Game, "TargetCharacter", HouseRole.Security), 0, 1, 0.5f, 4),
                            new LinearMapClamp(new AdjMoralStrength(Game, murderDom.MurderCrime, "Actor", "TargetCharacter"), -1, 1, 2, 1)),
                            new ThreePointMapClamp(murderDom.GetHasEliminationMotiveCheck("Actor", "TargetCharacter"), 0, 1, 10, 2, 0.1f, 0)
                        );
                }
            }
        }
    }
}
