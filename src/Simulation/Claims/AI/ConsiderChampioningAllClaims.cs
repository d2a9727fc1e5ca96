/*
 * Builds the AI scoring for whether the acting character champions a claim. The constructor passes
 * a five-year mean time to the base node, then builds one calculation tree and installs it through
 * SetPerPermutationUtility. The tree reads the characters stored in the evaluation context under
 * "Actor", "Claimant", "Loser" and "DemandTarget". It adds a 0.75 baseline to terms for approval,
 * kinship, bravery, moral comfort and the political fallout of a demand, and raises the total to
 * the fifth power before it becomes a probability.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Politics;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Hubris.AI;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Military.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.AI
{
    /// <summary>
    /// Supplies only a constructor; all behaviour beyond the scoring tree it builds comes from the
    /// base class.
    /// </summary>
    class ConsiderChampioningAllClaims : PossibleConsiderChampioningEachClaim<Claim>
    {
        /// <summary>
        /// Mean time in years handed to the base constructor; the per-permutation utility uses its
        /// own one-year figure, set at the end of the constructor.
        /// </summary>
        private const float NodeMTTHInYears = 5f;

        /// <summary>
        /// The base receives null for the utility; the tree built below is supplied afterwards
        /// through SetPerPermutationUtility.
        /// </summary>
        public ConsiderChampioningAllClaims(Game game)
            : base(game, NodeMTTHInYears, null)
        {
            // Domains are fetched once here: coreDom and warDom are captured by the condition
            // lambdas below and used on every evaluation, and claimsDom supplies the champion
            // moral-act factory.
            var claimsDom = Game.Domains.Get<ClaimsDom>();
            // coreDom drives the demand-fallout sum, which applies when Actor and DemandTarget
            // differ. As the list is written, a non-ruler Actor is tested first and adds a flat 1,
            // so the master checks after it only apply to rulers. In either master case the two
            // PoliticalApprovalHeuristic terms run in opposite directions: an input of 1 gives -1
            // for the first and 2 for the second, and an input of -1 gives 2 and -1.
            var coreDom = Game.Domains.Get<CoreDom>();
            // warDom gates the war branch. When Actor can declare war on DemandTarget's faction,
            // CalcPWC of their military strengths maps 0, 0.5 and 1 to 3, 1 and -1. When their
            // factions are already explicitly at war, the same comparison maps to -1, 0 and 2.
            // CanDeclareWar is tested first, so a pair meeting both conditions takes the first
            // mapping. If no condition holds, the branch adds 0.
            var warDom = Game.Domains.Get<WarDom>();
            // Together with UtilityMultiplier, these are the arguments of the ProbFromMTTH at the
            // end, which turns the tree's value into the per-permutation probability.
            const float UtilityMTTHInYears = 1;
            const float UtilityMultiplier = 250;
            // Holds one node, Power(Sum, 5). Reading each map's arguments as input points followed
            // by outputs: mutual approval of 2 adds -2 toward Claimant but 4 toward Loser. Kinship
            // up to 0.85 shifts the sum by up to -1 for Claimant and +1 for Loser. Rubberband maps
            // 0 to 1 onto 0 to 0.5, Brave moves the sum by 0.4 either way, and a moral comfort of
            // -1 adds 1. The 0.75 baseline alone gives 0.75^5, about 0.24; a sum of 1.5 gives
            // about 7.6.
            var calcs = new ICalculationNode[]
            {
                new Power(
                    new Sum(
                        new ConstantValue(0.75f),

                        new LinearMap(new RubberbandCalc(Game, "Actor", true, "Loser"),
                            0, 1f, 0, 0.5f),

                        new ThreePointMapClamp(
                            new AdjSumMutualApprovals(Game, "Actor", "Claimant"),
                            -2, 0, 2,
                            4, 0, -2),

                        new LinearMapClamp(
                            new AdjKinshipFactor(Game, "Actor", "Claimant", false),
                            0, 0.85f, 0, -1f),

                        new ThreePointMapClamp(
                            new AdjSumMutualApprovals(Game, "Actor", "Loser"),
                            -2, 0, 2,
                            -2, 0, 4),

                        new LinearMapClamp(
                            new AdjKinshipFactor(Game, "Actor", "Loser", false),
                            0, 0.85f, 0, 1f),

                        new LinearMap(new HasTrait<Brave>(Game, "Actor"),
                            -1, 1, 0.4f, -0.4f),

                        new ThreePointMapClamp(
                            new FactorPoliticalComfortHeuristic(Game,
                                new AdjMoralStrength(Game, claimsDom.OfferToChampion.ChampionMoralActFactory, "Actor", "DemandTarget"),
                                null, null, -0.2f, 0.2f,
                                0.6f, 3f, 1f, 0.25f),
                            -10, -1, 0,
                            10, 1, 0
                        ),
                        new IfThenElse(context => context.GetCharacter(CoreDom.ActorKey) != context.GetCharacter("DemandTarget"),
                            new Sum("Will lead to a demand to another character",
                                new ThreePointMapClamp(
                                    new AdjSumMutualApprovals(Game, "DemandTarget", "Loser"),
                                    -2, 0, 2,
                                    -1, 0, 2),

                                new LinearMapClamp(
                                    new AdjKinshipFactor(Game, "DemandTarget", "Loser", false),
                                    0, 0.85f, 0, 0.5f),

                                new ThreePointMapClamp(
                                    new AdjSumMutualApprovals(Game, "DemandTarget", "Claimant"),
                                    -2, 0, 2,
                                    2, 0, -1),

                                new LinearMapClamp(
                                    new AdjKinshipFactor(Game, "DemandTarget", "Claimant", false),
                                    0, 0.85f, 0, -0.5f),


                                new ThreePointMapClamp(
                                    new AdjSumMutualApprovals(Game, "Actor", "DemandTarget"),
                                    -2, 0, 2,
                                    2, 0, -1),

                                new LinearMapClamp(
                                    new AdjKinshipFactor(Game, "Actor", "DemandTarget", false),
                                    0, 0.85f, 0, -0.5f),

                                new IfElseList(
                                    context => !context.GetCharacter(CoreDom.ActorKey).IsRuler(),
                                    new ConstantValue("In-house or leads to system rebellion", 1),

                                    context => coreDom.Traversal.IsMaster(context.GetCharacter(CoreDom.ActorKey), context.GetCharacter("DemandTarget")),
                                    new Sum("May lead to ruler or vassal leader rebellion by demand target",
                                        new ThreePointMapClamp(new PoliticalApprovalHeuristic(Game, CoreDom.ActorKey, CoreDom.ActorKey), -1, 0, 1, 2, 0, -1),
                                        new ThreePointMapClamp(new PoliticalApprovalHeuristic(Game, CoreDom.ActorKey, "DemandTarget"), -1, 0, 1, -1, 0, 2)),
                                    context => coreDom.Traversal.IsMaster(context.GetCharacter("DemandTarget"), context.GetCharacter(CoreDom.ActorKey)),
                                    new Sum("May lead to ruler or vassal leader rebellion by actor",
                                        new ThreePointMapClamp(new PoliticalApprovalHeuristic(Game, "DemandTarget", CoreDom.ActorKey), -1, 0, 1, 2, 0, -1),
                                        new ThreePointMapClamp(new PoliticalApprovalHeuristic(Game, "DemandTarget", "DemandTarget"), -1, 0, 1, -1, 0, 2)),
                                    context => warDom.DeclareWar.CanDeclareWar(context.GetCharacter(CoreDom.ActorKey), context.GetFaction("DemandTarget")),
                                    new ThreePointMapClamp("May lead to war",
                                        new CalcPWC(Game,
                                            new DomainMilitaryStrength(Game, CoreDom.ActorKey, true),
                                            new DomainMilitaryStrength(Game, "DemandTarget", true)),
                                            0, 0.5f, 1f, 
                                            3, 1, -1),
                                    context => context.GetFaction(CoreDom.ActorKey).Get<FactionWars>().IsExplicitlyAtWarWith(context.GetFaction("DemandTarget")),
                                    new ThreePointMapClamp("May end the war",
                                        new CalcPWC(Game,
                                            new DomainMilitaryStrength(Game, CoreDom.ActorKey, true),
                                            new DomainMilitaryStrength(Game, "DemandTarget", true)),
                                            0, 0.5f, 1f, 
                                            -1, 0, 2),
                                    new ConstantValue("No consequence?", 0)))
                            )),
                    new ConstantValue(5))
            };

            // Wraps the array in ProbFromMTTH with a one-year mean time and a multiplier of 250,
            // so the tree is supplied here rather than through the null passed to the base
            // constructor.
            SetPerPermutationUtility(new Heuristics.ProbFromMTTH(UtilityMTTHInYears, UtilityMultiplier, calcs));
        }
    }
}
