/*
 * Builds an AI decision tree in which a house's actor considers punishing criminals that the house
 * holds charges against. An outer ProbabilityNode wraps a loop over each distinct charged criminal
 * who shares the actor's location or whom the actor is master of. For each criminal, a utility
 * sequence scores the target and then adds branches for execution, torture and, for houses of
 * Noble rank or higher, exile and a fine. Each RetrieveAndPunish branch runs a retrieval selector
 * before building its action. All nodes pass data through a context dictionary keyed by "Actor"
 * and "TargetCharacter".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.DiplomacySys;
using Telmetra.StarDynasties.Engine.MurderSys;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.Punishment.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Components;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Punishment.AI
{
    /// <summary>
    /// Top-level node: a ProbabilityNode with the per-criminal loop as its single child. houseType
    /// is passed down so that the punishments on offer depend on the house's rank.
    /// </summary>
    class ConsiderPunishingChargedCharacters : ProbabilityNode
    {
        public ConsiderPunishingChargedCharacters(Game game, HouseType houseType) : base(game, new ConsiderPunishingEachChargedCharacter(game, houseType))
        {
        }

        /// <summary>
        /// The base loop stores each element from GetElements in the context under
        /// "TargetCharacter", the key given to the base constructor. For each element it runs a
        /// ProbabilityNode around the per-target scoring sequence.
        /// </summary>
        class ConsiderPunishingEachChargedCharacter : ForEachSequenceNode<Character>
        {
            public ConsiderPunishingEachChargedCharacter(Game game, HouseType houseType) : base(game, new ConstantValue(0.5f), "TargetCharacter", new ProbabilityNode(game, new ConsiderPunishingSpecificCharacter(game, houseType)))
            {
                // The domains are looked up once when the node is built. CoreDom is then reused by
                // GetElements every time the loop is evaluated.
                Charging = Game.Domains.Get<ChargingDom>();
                CoreDom = Game.Domains.Get<CoreDom>();
            }
            
            private ChargingDom Charging;
            private CoreDom CoreDom;
            
            protected override IEnumerable<Character> GetElements(Dictionary<string, object> context)
            {
                Character actor = context.GetCharacter("Actor");

                // One criminal can appear in several charges, so Distinct keeps one entry per
                // person. The Where filter then keeps only criminals in the actor's location or
                // whom CoreDom.Traversal reports the actor as master of. The query is lazy, so the
                // charge list is read only when the base loop enumerates it.
                IEnumerable<Character> returned =
                    actor
                        .House
                        .Get<HouseCharging>()
                        .ChargeResponsibleForList
                        .Select(c => c.Criminal)
                        .Distinct()
                        .Where(c => c.Location == actor.Location || CoreDom.Traversal.IsMaster(actor, c));
                
                return returned;
            }

            protected override void ModifyContext(Dictionary<string, object> context, Character targetCharacter)
            {
                context.GetCharacter("Actor")
                    .House
                    .Get<HouseCharging>()
                    .ChargeResponsibleForList
                    .Where(c => c.Criminal == targetCharacter);
            }
            
            /// <summary>
            /// Scores one target, then adds child branches in a fixed order: execution, torture,
            /// exile, fine. GetName labels each per-target instance with the target.
            /// </summary>
            class ConsiderPunishingSpecificCharacter : UtilitySequenceNode
            {
                public ConsiderPunishingSpecificCharacter(Game game, HouseType houseType) : base(game)
                {
                    MurderDom MurderDom = Game.Domains.Get<MurderDom>();
                    PunishmentDom PunishmentDom = Game.Domains.Get<PunishmentDom>();
                    
                    // The utility sums five terms: political comfort regarding charges against the
                    // target, the Brave trait, the actor's adjusted approval of the target, the
                    // target's approval of the actor, and adjusted kinship. The sum goes through
                    // Power with ConstantValue(4), and the result is fed to ProbFromMTTH together
                    // with the constants 1 and 150.
                    Utility = new Heuristics.ProbFromMTTH(
                        1,
                        150, 
                        new ICalculationNode[] {
                            new Power((new Sum(
                                new ICalculationNode[] {
                                    new ThreePointMapClamp(new FactorPoliticalComfortHeuristic(Game,
                                        new AdjChargedAgainst(Game, "Actor", "TargetCharacter"), "Actor", 
                                        null, -0.2f, 0.2f, 0.6f, 3, 1, 0.25f), -3, -0.1f, 0, -6, 0, 10),
                            
                                    new LinearMap(new HasTrait<Brave>(Game, "Actor"), 
                                        -1, 1, 0.25f, -0.25f),
                                                                
                                    new ThreePointMapClamp(new AdjApprovalTo(Game, "Actor", "TargetCharacter"), -1, 0, 1, -2, 0, 3),
                                    new ThreePointMapClamp(new ApprovalTo(Game, "TargetCharacter", "Actor"), -1, 0, 1, -0.5f, 0, 1),

                                    new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "TargetCharacter"), 0, 0.85f, 0, 1),
                                })
                            ), new ConstantValue(4))
                        }
                    );

                    // Execution branch. Its utility is 0.02 plus the squared, clamped moral
                    // strength of the murder crime, plus a mapped elimination-motive check. Square
                    // keeps the moral-strength term non-negative.
                    AddChildNode(
                        new RetrieveAndPunish(
                            game,
                            new Sum(
                                new ICalculationNode[] {
                                    new ConstantValue(0.02f),
                                    new Square(new LinearMapClamp(new AdjMoralStrength(game, MurderDom.MurderCrime, "Actor", "TargetCharacter"), 
                                        -2, 0, 0, 1)),
                                    new LinearMap(Game.Domains.Get<MurderDom>().GetHasEliminationMotiveCheck("Actor", "TargetCharacter"), 0, 1, 0, 0.5f)
                                }),
                            (c) => new ExecuteAction(game, c.GetCharacter("Actor"), c.GetCharacter("TargetCharacter"))
                            )
                    );
                    
                    // Torture branch. It has no constant term, so its utility is only the squared,
                    // clamped moral strength of the torture crime, and it is zero whenever that
                    // clamped value is zero.
                    AddChildNode(
                        new RetrieveAndPunish(
                            game,
                            new Square(new LinearMapClamp(new AdjMoralStrength(game, PunishmentDom.TortureCharacter.TortureCrime, "Actor", "TargetCharacter"), 
                                -2, 0, 0, 1)),
                            (c) => new TortureAction(game, c.GetCharacter("Actor"), c.GetCharacter("TargetCharacter"))
                            )
                    );
                    
                    // Exile and fines are added from Noble, the lowest house type, upward.
                    if(houseType >= HouseType.Noble)
                    {
                        // Exile branch. It follows the execution pattern, but with a 0.01 base,
                        // the exile crime's moral strength and no motive term.
                        AddChildNode(
                            new RetrieveAndPunish(
                                game,
                                new Sum(
                                    new ICalculationNode[] {
                                        new ConstantValue(0.01f),
                                        new Square(new LinearMapClamp(new AdjMoralStrength(game, PunishmentDom.ExileCharacter.ExileCharacterCrime, "Actor", "TargetCharacter"), 
                                            -2, 0, 0, 1))
                                    }),
                                (c) => new ExileCharacterAction(game, c.GetCharacter("Actor"), c.GetCharacter("TargetCharacter"))
                                )
                        );
                        
                        if(houseType >= HouseType.Noble)
                        {
                            // The fine does not go through RetrieveAndPunish, so no retrieval
                            // selector runs first. ActionIfPossibleNode gets ConstantValue(1)
                            // instead of a computed score.
                            AddChildNode(new ActionIfPossibleNode(game, new ConstantValue(1),
                                (c) => new Simulation.Punishment.Actions.LevyFineAction(game, c.GetCharacter("Actor"), c.GetCharacter("TargetCharacter"))));
                        }
                    }
                }
                
                /// <summary>
                /// Appends the target character in parentheses to the base name, so per-target
                /// instances show which character they are weighing.
                /// </summary>
                public override LazyText GetName(Dictionary<string, object> context)
                {
                    LazyText returned = LazyText.Get(base.GetName(context));
                    returned.Append(" (", context.GetCharacter("TargetCharacter"), ")");

                    return returned;
                }

                /// <summary>
                /// The given utility goes to the base SequenceNode. Its two children are the
                /// retrieval selector and then an ActionIfPossibleNode that builds the punishment
                /// from the context with actionMap.
                /// </summary>
                class RetrieveAndPunish : SequenceNode
                {
                    public RetrieveAndPunish(Game game, ICalculationNode utility, Func<Dictionary<string, object>, ICharacterAction> actionMap) : base(game, utility)
                    {
                        AddChildNode(new RetrieveCharacter(Game));
                        AddChildNode(new ActionIfPossibleNode(Game, actionMap));
                    }

                    /// <summary>
                    /// The selector's children are tried in this order: the target belongs to
                    /// another house; the target is co-located or is not an ambassador; or the
                    /// actor's house can recall the target as an ambassador it sent.
                    /// </summary>
                    class RetrieveCharacter : SelectorNode
                    {
                        public RetrieveCharacter(Game game) : base(game)
                        {
                            AddChildNode(new CheckNode(Game, "Is NOT member of house", (c) => c.GetCharacter("Actor").House != c.GetCharacter("TargetCharacter").House));
                            AddChildNode(new CheckNode(Game, "Is same location or NOT ambassador", (c) => c.GetCharacter("Actor").Location == c.GetCharacter("TargetCharacter").Location || !c.GetCharacter("TargetCharacter").IsAmbassador()));
                            AddChildNode(new ActionIfPossibleNode(Game, (c) =>
                            {
                                // Returns null, meaning no recall action, when the actor's house
                                // has no HouseDiplomacy component or GetHouseAmbassadorSentTo
                                // finds no host house for the target. Otherwise it builds a
                                // RecallAmbassadorAction toward that host house.
                                Character actor = c.GetCharacter("Actor");
                                HouseDiplomacy diplomacy = actor.House.Get<HouseDiplomacy>();
                                House hostHouse = null;
                                if (diplomacy != null)
                                {
                                    hostHouse = diplomacy.GetHouseAmbassadorSentTo(c.GetCharacter("TargetCharacter"));
                                }
                                if (hostHouse == null)
                                {
                                    return null;
                                }
                                return new RecallAmbassadorAction(Game, actor, hostHouse);
                            }));
                        }
                    }
                }
            }
        }
    }
}
