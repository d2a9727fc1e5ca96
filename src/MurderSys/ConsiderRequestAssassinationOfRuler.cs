/*
 * An AI subtree that weighs asking for the murder of rulers the actor knows. A probability node
 * wraps a loop over each known character for which IsRuler holds, binds each one as
 * TargetCharacter, and tries an AskToMurderAction against it. Unlike the other murder loops, this
 * one does not filter by liveness or location.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Character = Telmetra.StarDynasties.Engine.Character;

namespace Telmetra.StarDynasties.Engine.MurderSys
{
    internal class ConsiderRequestAssassinationOfRuler : ProbabilityNode
    {
        /// <summary>
        /// The mean time in years for the loop's utility, converted to ticks through
        /// TimeDom.YearsToTicks when the loop is built.
        /// </summary>
        public const float NodeMTTHInYears = 5;

        public ConsiderRequestAssassinationOfRuler(Game game) : base(game, new ConsiderRequestAssassinationOfEachRuler(game))
        {
        }

        private class ConsiderRequestAssassinationOfEachRuler : ForEachSequenceNode<Character>
        {
            public ConsiderRequestAssassinationOfEachRuler(Game game) : base(game, new Heuristics.ProbFromMTTH((float)TimeDom.YearsToTicks(NodeMTTHInYears)), "TargetCharacter", new ProbabilityNode(game, new RequestAssassinationOfSpecificRuler(game)))
            {
            }

            protected override IEnumerable<Character> GetElements(Dictionary<string, object> context)
            {
                var actor = context.GetCharacter("Actor");
                // Only IsRuler is tested here, so rulers who are dead or colocated are not
                // excluded by this filter.
                return actor.KnownCharacterList.Where(c => c.IsRuler());
            }

            private class RequestAssassinationOfSpecificRuler : ActionIfPossibleNode
            {
                public RequestAssassinationOfSpecificRuler(Game game) : base(game, c => new AskToMurderAction(game, c.GetCharacter("Actor"), c.GetCharacter("TargetCharacter")))
                {
                    // The utility combines contact to the target, the sum of mutual approvals and
                    // kinship, each clamped, under a leading argument of 0.2.
                    Utility =
                        new Heuristics.ProbFromMTTH(0.2f,
                            new LinearMapClamp(new Heuristics.ContactTo(Game, "Actor", "TargetCharacter"), 0, 0.6f, 10, 1),
                            new ThreePointMapClamp(new AdjSumMutualApprovals(Game, "Actor", "TargetCharacter"), -2, -0.5f, 2, 0, 10, 1000),
                            new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "TargetCharacter"), 0, 0.85f, 1, 4)
                            );
                }
            }
        }
    }
}
