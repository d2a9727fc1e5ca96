/*
 * AI action-tree branch that may make an actor torture someone at its location. The candidates are
 * the characters there that the punishment domain says can be tortured. Each candidate is bound as
 * "TargetCharacter" and passed to a probability node. That node tries a TortureAction from
 * "Actor". Its utility is five times a ProbNonLinearSum over relationship, trait, morality, house,
 * kinship and motive terms.
 */
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Punishment.AI
{
    class ConsiderTorturingSomeone : ProbabilityNode
    {
        public ConsiderTorturingSomeone(Game game) : base(game,
            new ConsiderTorturingEachCharacter(game))
        {
        }

        internal class ConsiderTorturingEachCharacter : ForEachSequenceNode<Character>
        {
            readonly Engine.Punishment.PunishmentDom PunishmentDom;

            /// <summary>
            /// This loop node passes a constant 0.2 into its base call instead of assigning
            /// Utility, unlike the fining loop.
            /// </summary>
            public ConsiderTorturingEachCharacter(Game game) : base(game, new ConstantValue(0.2f), "TargetCharacter", 
                new ProbabilityNode(game, new TortureSpecificSomeone(game)
                    ))
            {
                PunishmentDom = Game.Domains.Get<Engine.Punishment.PunishmentDom>();
            }

            protected override IEnumerable<Character> GetElements(System.Collections.Generic.Dictionary<string, object> context)
            {
                Character actor = context["Actor"] as Character;
                // Where is lazy, so CanTorture runs for each located character only while the
                // sequence is being enumerated.
                return actor.Location.LocatedCharacterList.Where(c => PunishmentDom.TortureCharacter.CanTorture(actor, c));
            }

            internal class TortureSpecificSomeone : ActionIfPossibleNode
            {
                public TortureSpecificSomeone(Game game) : base(game,
                    (c) => new Engine.Punishment.Actions.TortureAction(game, c.GetCharacter("Actor"), c.GetCharacter("TargetCharacter")))
                {
                    var core = Game.Domains.Get<Core.CoreDom>();

                    // Fetched again here because this nested class has no reference to the
                    // enclosing node's PunishmentDom field.
                    var punishment = Game.Domains.Get<Engine.Punishment.PunishmentDom>();

                    // ProbNonLinearSum gets 1, twenty years converted to ticks and 1.75, followed
                    // by the terms. The whole result is multiplied by 5.
                    Utility = new Multiply(5f,
                        new ProbNonLinearSum(1f, TimeDom.YearsToTicks(20), 1.75f,
                            new ThreePointMapClamp(new Simulation.Relationships.AI.AdjApprovalTo(Game, "Actor", "TargetCharacter"), -1, 0, 1, -0.25f, 1.75f, 3.75f),
                            new LinearMap(new Simulation.Traits.AI.HasTrait<Simulation.Traits.Core.Cruel>(Game, "Actor"), -1, 1, 0.25f, -0.25f),
                            new LinearMapClamp(new Simulation.Hubris.AI.RubberbandCalc(Game, "Actor"), 0, 1.0f, 0.0f, 0.5f),
                            new LinearMapClamp(new Engine.Politics.AI.FactorPoliticalComfortHeuristic(Game, 
                                new Simulation.Morality.AI.AdjMoralStrength(Game, punishment.TortureCharacter.TortureCrime, "Actor", "TargetCharacter"), "Actor"), -10, 0, 20, 0),
                            new IfThenElse((c) => c.GetHouse("TargetCharacter") == c.GetHouse("Actor"), 
                                new LinearMapClamp("In My House", new Engine.Roles.AI.BestSkillLevelHeuristic(Game, "TargetCharacter"), 0.25f, 1f, 0.25f, 1f), 
                                new ConstantValue("In Other House", 0f)),
                            new LinearMapClamp(new Simulation.Kinship.AI.AdjKinshipFactor(Game, "Actor", "TargetCharacter", false), 0, 0.85f, 0, 1),
                            new LinearMapClamp(new Simulation.Relationships.AI.ApprovalTo(Game, "TargetCharacter", "Actor"), 0, 1, 0, 1),
                            new LinearMap(Game.Domains.Get<Engine.MurderSys.MurderDom>().GetHasEliminationMotiveCheck("Actor", "TargetCharacter"), 0, 1, 0, 2)
                        )
                    );
                }
            }
        }
    }
}
