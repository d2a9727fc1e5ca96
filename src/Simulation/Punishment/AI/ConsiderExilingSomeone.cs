/*
 * Builds the AI decision tree by which a character weighs exiling someone present at their own
 * location. It has the same structure as the execution tree: a probability node wraps a loop over
 * eligible characters, each candidate is placed in the context under TargetCharacter, and
 * ExileSpecificSomeone scores the pair and issues an ExileCharacterAction when possible.
 * Eligibility and the utility formula are exile-specific. The context must supply the acting
 * character under Actor.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Hubris.AI;
using Telmetra.StarDynasties.Engine.MurderSys;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.Punishment;
using Telmetra.StarDynasties.Engine.Punishment.Actions;
using Telmetra.StarDynasties.Engine.Roles.AI;

namespace Telmetra.StarDynasties.Engine.Simulation.Punishment.AI
{
    internal class ConsiderExilingSomeone : ProbabilityNode
    {
        public ConsiderExilingSomeone(Game game)
            : base(game, new ConsiderExilingEachCharacter(game))
        {
        }

        internal class ConsiderExilingEachCharacter : ForEachSequenceNode<Character>
        {
            private readonly PunishmentDom PunishmentDom;

            /// <summary>
            /// The TargetCharacter key here must match the one ExileSpecificSomeone reads from the
            /// context.
            /// </summary>
            public ConsiderExilingEachCharacter(Game game)
                : base(
                    game, new ConstantValue(0.5f), "TargetCharacter",
                    new ProbabilityNode(game, new ExileSpecificSomeone(game)))
            {
                PunishmentDom = Game.Domains.Get<PunishmentDom>();
            }

            protected override IEnumerable<Character> GetElements(Dictionary<string, object> context)
            {
                var actor = context["Actor"] as Character;
                // CanExileCharacter returns a VisibleValidity, and only Valid keeps a candidate;
                // every other result drops it.
                return
                    actor.Location.LocatedCharacterList.Where(
                        c => PunishmentDom.ExileCharacter.CanExileCharacter(actor, c, null) == VisibleValidity.Valid);
            }

            internal class ExileSpecificSomeone : ActionIfPossibleNode
            {
                public ExileSpecificSomeone(Game game)
                    : base(
                        game,
                        c =>
                        new ExileCharacterAction(game, c.GetCharacter("Actor"), c.GetCharacter("TargetCharacter")))
                {
                    var coreDom = Game.Domains.Get<CoreDom>();
                    var punishmentDom = Game.Domains.Get<PunishmentDom>();
                    // The utility follows the execution formula with three changes: there is no
                    // Cruel term, the elimination motive maps 0..1 to 0..1 instead of 0..-1, and
                    // PunishableCrimesCalc adds a further 0..1 term. The moral strength fed to the
                    // political comfort heuristic comes from the exile crime. That comfort is
                    // clamped from -10..0 onto 20..0, so -5 yields 10 and anything below -10 stays
                    // at 20. The target's approval of the actor maps from -1, -0.5, 1 to -2.5,
                    // -0.5, 1, so -0.75 yields -1.5.
                    Utility = new Multiply(
                        2.0f,
                        new ProbNonLinearSum(
                            1.0f, TimeDom.YearsToTicks(25f), 2.0f,
                            new ConstantValue(1.75f),
                            new LinearMapClamp(new RubberbandCalc(Game, "Actor", true), 0, 1, 0.0f, 0.5f),
                            new LinearMapClamp(
                                new FactorPoliticalComfortHeuristic(
                                    Game, new AdjMoralStrength(Game, punishmentDom.ExileCharacter.ExileCharacterCrime, "Actor", "TargetCharacter"), 
                                    "Actor", null, -0.2f, 0.2f, 0.6f, 3.0f, 1.0f, 0.25f), -10.0f, 0.0f, 20.0f, 0.0f),
                            new ThreePointMapClamp(new AdjApprovalTo(Game, "Actor", "TargetCharacter"), -1.0f, 0.0f, 1.0f, -2.5f, 0.0f, 2.5f),
                            new ThreePointMapClamp(
                                new ApprovalTo(Game, "TargetCharacter", "Actor"), -1.0f, -0.5f, 1f, -2.5f, -0.5f, 1f),
                            new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "TargetCharacter"), 0.0f, 0.85f, 0.0f, 1.0f),
                            new LinearMap(
                                Game.Domains.Get<MurderDom>().GetHasEliminationMotiveCheck("Actor", "TargetCharacter"),
                                0.0f, 1.0f, 0.0f, 1.0f),
                            new LinearMap(
                                new PunishableCrimesCalc(
                                    game,
                                    "Actor", "TargetCharacter"),
                                0.0f, 1.0f, 0.0f, 1.0f),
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
