/*
 * Scores whether a ruler who serves a master should rebel against that master, and offers that
 * rebellion as an action. ConsiderBetrayingLeader wraps one StartARulerRebellion child. That
 * child's constructor builds a single summed calculation tree over the "Actor" and "Leader"
 * context entries. The same tree drives both the node's Utility and GetLikelihoodHeuristic. When
 * the action runs, it is a RulerRebellionAction for the context's "Actor".
 */
using System;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Hubris.AI;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.AI {
	internal class ConsiderBetrayingLeader : ProbabilityNode {
		public ConsiderBetrayingLeader(Game game)
			: base(game, new StartARulerRebellion(game)) {
		}

		public class StartARulerRebellion : ActionIfPossibleNode {
			private readonly ICalculationNode SumOfFactors;

			private readonly CoreDom CoreDom;

			private readonly PoliticsDom PoliticsDom;

			public StartARulerRebellion(Game game)
				: base(game, c => new RulerRebellionAction(game, c.GetCharacter("Actor"))) {
				this.CoreDom = this.Game.Domains.Get<CoreDom>();
				// PoliticsDom must be set before the tree is built, because AdjMoralStrength below
				// reads its RulerRebellion crime.
				this.PoliticsDom = this.Game.Domains.Get<PoliticsDom>();
				// Starts from a 0.5 baseline and adds a signed shift for each factor: moral
				// strength, rubberbanding, mutual approval, kinship, charges, political approval
				// and four traits.
				this.SumOfFactors = new Sum(
					new ConstantValue(0.5f),
					new ThreePointMap(
						new FactorPoliticalComfortHeuristic(
							this.Game, 
							new AdjMoralStrength(game, this.PoliticsDom.RulerRebellion.RulerRebellionCrime, "Actor", "Leader"),
							"Actor", 
							"Leader", 
							-0.2f, 0.2f, 0.6f, 3f, 1f, 0.25f), 
						-2f, -1f, 0, 1f, 0.5f, 0),
					new LinearMap(new RubberbandCalc(this.Game, "Actor", true), 0, 1f, 0, 0.5f),
					new FivePointMapClamp(
						new AdjApprovalTo(game, "Actor", "Leader"), 
						-1f, -0.75f, -0.25f, 0.75f, 1f, 
						-3f, -1f, 0, 2, 4),
					new FivePointMapClamp(
						new ApprovalTo(game, "Leader", "Actor"), 
						-1f, -0.5f, 0, 0.5f, 1f, 
						-0.75f, -0.25f, 0, 0.25f, 0.75f),
					new LinearMap(
						new AdjKinshipFactor(game, "Actor", "Leader", false), 
						0, 0.85f, 0, 0.25f),
					new LinearMap(
						new FactorPoliticalComfortHeuristic(
							this.Game, 
							new AdjChargedAgainst(game, "Actor", "Leader"), 
							null, 
							null, 
							-0.2f, 0.2f, 0.6f, 3f, 1f, 0.25f), -2, 0f, -1, 0),
					new ThreePointMapClamp(
						new PoliticalApprovalHeuristic(this.Game, "Actor", "Leader"), 
						-0.25f, 0f, 0.25f, 
						-0.5f, 0, 0.5f),
					new LinearMap(new HasTrait<Fickle>(this.Game, "Actor"), -1f, 1f, 0.3f, -0.3f),
					new ThreePointMap(new HasTrait<Proud>(this.Game, "Actor"), -1f, 0f, 1f, 0.15f, 0, -0.3f),
					new ThreePointMap(new HasTrait<Greedy>(this.Game, "Actor"), -1f, 0f, 1f, 0.15f, 0, -0.3f),
					new ThreePointMap(new HasTrait<Cowardly>(this.Game, "Actor"), -1f, 0f, 1f, -0.15f, 0, 0.3f)
				);

				// MostlyDeterministic wraps the same sum, so utility and the likelihood heuristic
				// rise and fall together.
				this.Utility = new MostlyDeterministic(this.SumOfFactors);
			}

			public float GetLikelihoodHeuristic(Character actor) {
				if (actor == null) {
					throw new ArgumentNullException("actor");
				}
				// A non-ruler is rejected, and so is a ruler who is also a leader.
				if (!actor.IsRuler() || actor.IsLeader()) {
					throw new ArgumentException("actor is not a ruler");
				}
				Character leader = this.CoreDom.Traversal.GetMaster(actor);
				if (leader == null) {
					throw new InvalidOperationException("actor does not have a master");
				}
				// The pooled dictionary supplies the "Actor" and "Leader" keys the tree reads, and
				// it is returned on dispose after the value has been computed.
				using (var dictionary = PooledDictionary<string, object>.Get()) {
					dictionary["Actor"] = actor;
					dictionary["Leader"] = leader;
					// Clamps the sum to 0..1.5 and scales it into 0..1: a sum of 0.75 gives 0.5,
					// 2.0 gives 1, and -0.4 gives 0.
					return Math.Max(0f, Math.Min(1.5f, this.SumOfFactors.GetValue(dictionary))) / 1.5f;
				}
			}
		}
	}
}
