/*
 * Builds the AI consideration that scores whether a character should press a claim as a demand,
 * evaluating each permutation of the Actor, DemandTarget and Loser keys held in the calculation
 * context. All the work happens in the constructor. It fetches the core and war domains, then
 * gives the base class one utility tree: a sum of weighted factors, raised to the fifth power,
 * then passed to an MTTH-based probability heuristic.
 */
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Hubris.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.Military.AI;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.AI
{
	internal class ConsiderDemandingAllClaims : PossibleConsiderDemandingEachClaim<Claim>
	{
		/// <summary>
		/// Node-level mean time to happen in years, handed to the base constructor; the
		/// per-permutation heuristic below takes its own separate arguments.
		/// </summary>
		private const float NodeMTTHInYears = 5f;

		public ConsiderDemandingAllClaims(Game game) : base(game, NodeMTTHInYears, null)
		{
			// Both domains are fetched once here and captured by the branch lambdas below, so
			// later evaluations reuse them instead of querying Game.Domains each time.
			CoreDom core = Game.Domains.Get<CoreDom>();
			Simulation.Politics.Wars.WarDom war = Game.Domains.Get<Simulation.Politics.Wars.WarDom>();

			// The sum starts at 0.25 and adds terms for rubberbanding, for approval and kinship
			// between each pair of the three parties, for the Greedy, Proud and Brave traits, and
			// for the moral strength of the demand. Ties between Actor and DemandTarget map to
			// negative values, so they lower the score. The IfElseList has four outcomes: a
			// non-ruler actor adds a flat 1, a master–vassal pair weighs political approval on
			// each side, a possible or ongoing war weighs relative military strength, and
			// otherwise it adds 0. Raising the total to the power 5 widens gaps: a sum of 2 gives
			// 32, while 1 stays 1.
			SetPerPermutationUtility(
				new Heuristics.ProbFromMTTH(
					1,
					250,
					new Power(
						new Sum(
							new ConstantValue(0.25f),
							new LinearMap(new RubberbandCalc(Game, "Actor", true, "Loser"), 0, 1, 0, 0.5f),
							new ThreePointMapClamp(new AdjSumMutualApprovals(Game, "Actor", "Loser"), -2, 0, 2, -2, 0, 4),
							new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "Loser", false), 0, 0.85f, 0, 1),
							new ThreePointMapClamp(new AdjSumMutualApprovals(Game, "Actor", "DemandTarget"), -2, 0, 2, 2, 0, -1),
							new LinearMapClamp(new AdjKinshipFactor(Game, "Actor", "DemandTarget", false), 0, 0.85f, 0, -0.5f),
							new ThreePointMapClamp(new AdjSumMutualApprovals(Game, "DemandTarget", "Loser"), -2, 0, 2, -1, 0, 2),
							new LinearMapClamp(new AdjKinshipFactor(Game, "DemandTarget", "Loser", false), 0, 0.85f, 0, 0.5f),
							new LinearMap(new HasTrait<Greedy>(Game, "Actor"), -1, 1f, 0.4f, -0.4f),
							new LinearMap(new HasTrait<Proud>(Game, "Actor"), -1, 1, 0.4f, -0.4f),
							new LinearMap(new HasTrait<Brave>(Game, "Actor"), -1, 1, 0.4f, -0.4f),
							new ThreePointMapClamp(new FactorPoliticalComfortHeuristic(Game, new AdjMoralStrength(Game, new DemandMoralActFactory(Game), "Actor", "DemandTarget")), -10, -1, 0, 10, 1, 0),
							
							new IfElseList(
								c => !c.GetCharacter("Actor").IsRuler(), 
								new ConstantValue("In-house or leads to system rebellion", 1),
								c => core.Traversal.IsMaster(c.GetCharacter("Actor"), c.GetCharacter("DemandTarget")), 
								new Sum(
									"May lead to ruler or vassal leader rebellion by demand target",
									new ThreePointMapClamp(new PoliticalApprovalHeuristic(Game, "Actor", "Actor"), -1, 0, 1, 2, 0, -1),
									new ThreePointMapClamp(new PoliticalApprovalHeuristic(Game, "Actor", "DemandTarget"), -1, 0, 1, -1, 0, 2)),
								c => core.Traversal.IsMaster(c.GetCharacter("DemandTarget"), c.GetCharacter("Actor")),
								new Sum(
									"May lead to ruler or vassal leader rebellion by actor",
									new ThreePointMapClamp(new PoliticalApprovalHeuristic(Game, "DemandTarget", "Actor"), -1, 0, 1, 2, 0, -1),
									new ThreePointMapClamp(new PoliticalApprovalHeuristic(Game, "DemandTarget", "DemandTarget"), -1, 0, 1, -1, 0, 2)),

								// Could lead to war
								c => war.DeclareWar.CanDeclareWar(c.GetCharacter("Actor"), c.GetFaction("DemandTarget")),
								new ThreePointMapClamp("May lead to war",
									new CalcPWC(game, new DomainMilitaryStrength(game, "Actor", true), new DomainMilitaryStrength(game, "DemandTarget", true)), 0, 0.5f, 1, 3, 1, -1),
								c => c.GetFaction("Actor").Get<FactionWars>().IsExplicitlyAtWarWith(c.GetFaction("DemandTarget")),
								new ThreePointMapClamp("May end the war",
									new CalcPWC(game, new DomainMilitaryStrength(game, "Actor", true), new DomainMilitaryStrength(game, "DemandTarget", true)), 0, 0.5f, 1, -1, 0, 2),
								new ConstantValue("No consequence?", 0))),
						new ConstantValue(5))));
		}
	}
}
