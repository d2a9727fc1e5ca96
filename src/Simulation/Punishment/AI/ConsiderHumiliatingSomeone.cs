/*
 * Lets an AI character weigh humiliating the characters around it. ConsiderHumiliatingSomeone
 * wraps a per-character loop in a probability node. ConsiderHumiliatingEachCharacter lists the
 * characters at the actor's location that the torture rules allow as targets, puts each in the
 * context under "TargetCharacter", and runs a probability-wrapped HumiliateSpecificSomeone. That
 * node builds a HumiliateAction for the "Actor" and "TargetCharacter" pair and scores it with a
 * utility tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Punishment;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Hubris.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.MurderSys;
using Telmetra.StarDynasties.Engine.Simulation.Punishment.Actions;

namespace Telmetra.StarDynasties.Engine.Simulation.Punishment.AI {
    class ConsiderHumiliatingSomeone : ProbabilityNode {
        public ConsiderHumiliatingSomeone(Game game) : base(game, new ConsiderHumiliatingEachCharacter(game)) {
        }

        internal class ConsiderHumiliatingEachCharacter : ForEachSequenceNode<Character> {
            /// <summary>
            /// Cached once in the constructor so that each GetElements call can reach the torture
            /// rules without looking up the domain again.
            /// </summary>
            readonly PunishmentDom PunishmentDom;

            public ConsiderHumiliatingEachCharacter(Game game) : base(game, new ConstantValue(0.2f), "TargetCharacter", new ProbabilityNode(game, new HumiliateSpecificSomeone(game))) {
                PunishmentDom = Game.Domains.Get<PunishmentDom>();
            }

            /// <summary>
            /// Expects a Character under "Actor"; any other value makes the cast null and the
            /// Location access throw. The Where filter is lazy, so CanTorture runs only as the loop
            /// walks the list.
            /// </summary>
            protected override IEnumerable<Character> GetElements(Dictionary<string,Object> context) {
                var actor = context["Actor"] as Character;
                return actor.Location.LocatedCharacterList
                    .Where(c => PunishmentDom.TortureCharacter.CanTorture(actor, c));
            }        

           internal class HumiliateSpecificSomeone : ActionIfPossibleNode
            {

                /// <summary>
                /// The lambda reads "Actor" and "TargetCharacter" from the context, so these keys
                /// must match the element key given to the loop in the enclosing constructor.
                /// </summary>
                public HumiliateSpecificSomeone(Game game)
                    : base(game, c => new HumiliateAction(game, c.GetCharacter("Actor"), c.GetCharacter("TargetCharacter"))) {

                    var coreDom = Game.Domains.Get<CoreDom>();
                    var punishmentDom = Game.Domains.Get<PunishmentDom>();

                    // Each term is turned into a score and combined by ProbNonLinearSum, and the
                    // total is multiplied by 5. With input points listed before output points, the
                    // approval term maps approval -1 to -0.25, 0 to 1.75 and 1 to 3.75. The
                    // political-comfort term maps -10 to 20 and 0 to 0, so a lower comfort value
                    // scores higher. An elimination motive of 1 adds 2.
                    Utility = new Multiply(5,
                        new ProbNonLinearSum(1, TimeDom.YearsToTicks(20), 1.75f,
                            new ThreePointMapClamp(new AdjApprovalTo(Game, "Actor", "TargetCharacter"), -1f, 0f, 1f, -0.25f, +1.75f, 3.75f),
                            new LinearMapClamp(new RubberbandCalc(Game, "Actor", true), 0f, 1f, 0f, 0.5f),
                            new LinearMapClamp(new FactorPoliticalComfortHeuristic(Game, new AdjMoralStrength(Game, punishmentDom.TortureCharacter.HumiliateCrime, "Actor", "TargetCharacter"), "Actor", null, -0.2f, 0.2f, 0.6f, 3, 1f, 0.25f), -10f, 0f, 20f, 0f),
                            new LinearMapClamp(new ApprovalTo(Game, "TargetCharacter", "Actor"), 0f, 1f, 0f, 1f),
                            new LinearMap(game.Domains.Get<MurderDom>().GetHasEliminationMotiveCheck("Actor", "TargetCharacter"), 0f, 1f, 0f, 2f)
                        )
                    );
                }

            }    
        }
        
    }
}
