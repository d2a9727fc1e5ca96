/*
 * Scores and carries out splitting the actor's realm by founding a vassal faction on one of its
 * own non-capital systems and then handing that vassal a neighbouring system. The outer selector
 * walks candidate systems, placing each in the context under "TargetSystem", and weighs a
 * CreateVassalAndGiveSystem option for it against a fixed 0.1 option to do nothing. That option's
 * sequence first runs FormVassalAction. It then runs a nested selector that picks one nearby
 * actor-owned system under "NearbySystem" and gives it to the faction looked up from
 * "TargetSystem".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.AI.Calculations;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Calculations;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Nodes.ManageDirectVassalCount {
	class FormOneVassalFaction : ForEachUtilitySelectorNode<StarSystem> {
		readonly PoliticsDom PoliticsDom;

		public FormOneVassalFaction(Game game, ConsiderReducingDirectVassals parent) : base(game, "TargetSystem", new CreateVassalAndGiveSystem(game)) {
			this.PoliticsDom = this.Game.Domains.Get<PoliticsDom>();

			// The whole branch scores 1 only while the parent reports that more vassals can be
			// created; no else value is supplied here.
			this.Utility = new IfThenElse(context => parent.CanCreateMoreVassals(context), new ConstantValue(1));

			// This competes with every per-system option, so a candidate whose score falls below
			// 0.1 loses to doing nothing.
			this.AddChildNode(new SuccessNode(this.Game, "Decide not to form any vassal factions", new ConstantValue(0.1f)));
		}

		protected override IEnumerable<StarSystem> GetElements(Dictionary<string, object> context) {
			Faction faction = context.GetFaction("Actor");
			//Find non-capital systems that have nearby non-capital systems controlled by your empire.
			return faction.SystemList.Where(s => !s.IsCapitalSystem() && s.Get<StarProximity>().NearbySystemList.Count(ns => ns.Faction == s.Faction && !ns.IsCapitalSystem()) > 0);
		}

		class CreateVassalAndGiveSystem : SequenceNode {
			public CreateVassalAndGiveSystem(Game game) : base(game) {
				// Each factor is a piecewise map, and the product is squared to widen the gaps
				// between candidates. High mutual approval (-2→0, 0→1, 2→2) and high kinship (0→1,
				// 0.85→2) favour the system, and low infrastructure is preferred (1→1.5, 10→0.5).
				// A step distance of 1 maps to 0 and zeroes the score. Example: approval 2,
				// kinship 0.85, no blocking, infrastructure 5 and distance 4 give 2·2·1·1·1 = 4,
				// which squares to 16.
				this.Utility = new Square(new Multiply(new ThreePointMapClamp(new AdjSumMutualApprovals(this.Game, "Actor", "TargetSystem"), 
						                      -2, 0, 2, 0, 1, 2),
					                      new LinearMapClamp(new AdjKinshipFactor(this.Game, "Actor", "TargetSystem"), 0, 0.85f, 1, 2),
					                      new IfThenElse(context => this.BlocksAnotherVassalFaction(context), new ConstantValue(0.25f), new ConstantValue(1)),
					                      new ThreePointMapClamp(new InfrastructureLevelCalc(game, "TargetSystem"), 1, 5, 10, 1.5f, 1, 0.5f),
					                      new ThreePointMapClamp(new StepDistanceCalc("TargetSystem", "Actor"), 1, 4, 8, 0, 1, 2)));

				// This must run before GiveNearbySystem, whose gift target is the faction looked
				// up from TargetSystem.
				this.AddChildNode(new ActionNode(this.Game, context => new FormVassalAction(this.Game, context.GetCharacter("Actor"), context.GetStarSystem("TargetSystem"))));

				this.AddChildNode(new GiveNearbySystem(this.Game));
			}
			
			/// <summary>
			/// Returns true when a same-league neighbouring faction has at most one nearby system
			/// held by another faction of that league. Such candidates get a 0.25 factor, which
			/// becomes 0.0625 after squaring.
			/// </summary>
			bool BlocksAnotherVassalFaction(Dictionary<string, object> context) {
				var starSystem = context.GetStarSystem("TargetSystem");
				foreach (var nearbyVassalFaction in starSystem.Get<StarProximity>().NearbyFactionList.Where(f => f != starSystem.Faction && f.League == starSystem.Faction.League)) {
					if (nearbyVassalFaction.Get<FactionProximity>().NearbySystemList.Count(s => s.Faction != nearbyVassalFaction && s.Faction != null && s.Faction.League == starSystem.Faction.League) <= 1) 
						return true;
				}
				return false;
			}
		}

		class GiveNearbySystem : ForEachUtilitySelectorNode<StarSystem> {
			public GiveNearbySystem(Game game) : base(game, "NearbySystem", new GiveSpecificSystem(game)) {  }

			protected override IEnumerable<StarSystem> GetElements(Dictionary<string, object> context) {
				Faction actorFaction = context.GetFaction("Actor");
				// Only actor-owned, non-capital neighbours of the target qualify, and each is
				// stored under "NearbySystem".
				return context.GetStarSystem("TargetSystem").Get<StarProximity>().NearbySystemList.Where(s => s.Faction == actorFaction && !s.IsCapitalSystem());
			}
		}

		class GiveSpecificSystem : ActionNode {
			public GiveSpecificSystem(Game game) : base(game, context => new GiveSystemAction(game, context.GetCharacter("Actor"), context.GetStarSystem("NearbySystem"), context.GetFaction("TargetSystem"))) {
				// This scores in the opposite direction to the vassal choice: low approval (-2→2,
				// 2→0), weak kinship (0→1, 0.85→0.15), low infrastructure and greater step
				// distance favour a system being given away. A neighbour one step from the actor
				// scores 0.
				this.Utility = new Square(new Multiply(new ThreePointMapClamp(new AdjSumMutualApprovals(this.Game, "Actor", "NearbySystem"), -2, 0, 2, 2, 1, 0),
				                                       new LinearMapClamp(new AdjKinshipFactor(this.Game, "Actor", "NearbySystem"), 0, 0.85f, 1, 0.15f),
				                                       new ThreePointMapClamp(new InfrastructureLevelCalc(game, "NearbySystem"), 1, 5, 10, 1.5f, 1, 0.5f),
				                                       new ThreePointMapClamp(new StepDistanceCalc("NearbySystem", "Actor"), 1, 4, 8, 0, 1, 2)));
			}

		}

	}
}
