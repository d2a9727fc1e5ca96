/*
 * Iterates over the characters GatheringsDom lists as honorable for the actor, binding each one to
 * "TargetCharacter" and running ConsiderHonoringSpecificCharacter on it. Its own utility is a
 * Heaviside over the sum of three mapped terms: hosting money prudency, the actor's general
 * opinion, and whether the actor has the Friendly trait.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.AI {
    class ConsiderHonoringEachCharacter : ForEachUtilitySequenceNode<Character> {
        private readonly GatheringsDom GatheringsDom;

        public ConsiderHonoringEachCharacter(Game game) : base(game, "TargetCharacter", 
                                    new ConsiderHonoringSpecificCharacter(game)) {
            GatheringsDom = Game.Domains.Get<GatheringsDom>();

            // At the top of the ConsiderHonoringEachCharacter chain, remove the character and the probability of their house,
            // Leaving only the probability that we are going to consider honoring *someone* in our family
            Utility = new Heaviside(
                    new Sum(
                        new ThreePointMap(
                            new HostingMoneyPrudency(Game, "Actor"),
                            -1.0f, 0.0f, 1.0f,   1.0f, 0.0f, -5.0f
                        ),
                        new FourPointMapClamp(
                            new GeneralOpinionCalc(Game, "Actor"),
                            -1.0f, -0.25f, 0.0f, 0.25f,
                            -2.0f, 0.0f, 0.25f, 0.0f
                        ),
                        new LinearMap(
                            new HasTrait<Friendly>(Game, "Actor"),
                            -1.0f, 1.0f, -0.25f, 0.25f
                        )
                    )
                );
        }

        /// <summary>
        /// A new list is passed on every call, so candidates from an earlier evaluation never carry
        /// over into the next one.
        /// </summary>
        protected override IEnumerable<Character> GetElements(Dictionary<string, object> context) {
            return GatheringsDom.AppendHonorableCharacters(context.GetCharacter("Actor"), new List<Character>());
        }
    }

}
