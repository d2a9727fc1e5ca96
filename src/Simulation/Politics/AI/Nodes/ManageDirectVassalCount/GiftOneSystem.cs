/*
 * Scores and carries out gifting one of the actor's non-capital systems to a small neighbouring
 * faction of its league. The outer selector yields candidate systems under "TargetSystem". For
 * each candidate, a sequence records the actor's system count, then runs a selector that either
 * offers the system to one valid recipient through a negotiation or keeps it. The sequence
 * succeeds only if the actor's system count dropped, and the field NumSystemsBeforeGift carries
 * that count from the first step to the last, so the step order matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.AI;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.AI.Calculations;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Calculations;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation.Negotiables;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Nodes.ManageDirectVassalCount {
	class GiftOneSystem : ForEachUtilitySelectorNode<StarSystem> {
		PoliticsDom PoliticsDom;

		public GiftOneSystem(Game game, ConsiderReducingDirectVassals parent) : base(game, "TargetSystem", new GiveSpecificSystem(game)) {
			this.PoliticsDom = this.Game.Domains.Get<PoliticsDom>();

			// Scores 3 while the parent allows more gifts; no else value is supplied here.
			this.Utility = new IfThenElse(context => parent.CanGiftMoreSystems(context), new ConstantValue(1 + 2));
		}

		protected override IEnumerable<StarSystem> GetElements(Dictionary<string, object> context) {
			Character actor = context.GetCharacter("Actor");
			Faction actorFaction = actor.GetFaction();
			CharacterActionHistory characterHistory = actor.Get<CharacterActionHistory>();
			// The ideal ruler count is halved with integer division and floored at 2: an ideal of
			// 7 gives 3, and an ideal of 3 gives 1, which is raised to 2.
			int maxVassalSize = Math.Max(2, this.PoliticsDom.VassalLimit.GetIdealNumRulers(actorFaction) / 2);

			// The method yields lazily, so these checks run while the selector enumerates the
			// candidates.
			foreach (StarSystem system in actorFaction.SystemList.Where(s => !s.IsCapitalSystem())) {
				// A system qualifies when some nearby faction in the actor's league holds fewer
				// systems than maxVassalSize.
				if (system.Get<StarProximity>().NearbyFactionList.Any(f => f.League == actorFaction.League && f.SystemList.Count < maxVassalSize)) {
					//Has a nearby vassal smaller than our max.
					if (characterHistory.GetYearsSinceExact(new DemandSystemAction(this.Game, actor, system)) > 0) {
						//Haven't demanded this system recently
						yield return system;
					}
				}
			}
		}

		class GiveSpecificSystem : SequenceNode {
			int NumSystemsBeforeGift;

			public GiveSpecificSystem(Game game) : base(game) {
				// Low mutual approval (-2→2, 2→0), weak kinship (0→1, 0.85→0.15), low
				// infrastructure and greater step distance raise the score, and the product is
				// squared. A distance of 1 maps to 0 and rules the system out.
				this.Utility = new Square(new Multiply(new ThreePointMapClamp(new AdjSumMutualApprovals(this.Game, "Actor", "TargetSystem"), -2, 0, 2, 2, 1, 0),
				                                       new LinearMapClamp(new AdjKinshipFactor(this.Game, "Actor", "TargetSystem"), 0, 0.85f, 1, 0.15f),
				                                       new ThreePointMapClamp(new InfrastructureLevelCalc(game, "TargetSystem"), 1, 5, 10, 1.5f, 1, 0.5f),
				                                       new ThreePointMapClamp(new StepDistanceCalc("TargetSystem", "Actor"), 1, 4, 8, 0, 1, 2)));

				// This snapshot must come before the gift, because DidGiftSystem compares the
				// later count against it.
				this.AddChildNode(new CheckNode(this.Game, this.TrackNumSystems));
				this.AddChildNode(new GiveToSpecificFaction(this.Game));
				// GiveToSpecificFaction can succeed through "Keep System" without any transfer,
				// and this check turns that outcome into failure of the sequence.
				this.AddChildNode(new CheckNode(this.Game, this.DidGiftSystem));
			}

			bool TrackNumSystems(Dictionary<string, object> context) {
				// The count is stored on the node instance, so each run of the sequence overwrites
				// it.
				this.NumSystemsBeforeGift = context.GetFaction("Actor").SystemList.Count();
				return true;
			}

			bool DidGiftSystem(Dictionary<string, object> context) {
				// Success needs a strictly smaller count, for example 8 systems before and 7
				// after.
				return context.GetFaction("Actor").SystemList.Count() < this.NumSystemsBeforeGift;
			}
		}

		class GiveToSpecificFaction : ForEachUtilitySelectorNode<Faction> {
			PoliticsDom PoliticsDom;

			public GiveToSpecificFaction(Game game) : base(game, "TargetFaction") {
				this.PoliticsDom = this.Game.Domains.Get<PoliticsDom>();
				CoreDom CoreDom = this.Game.Domains.Get<CoreDom>();

				// Each recipient's score multiplies three factors and is then squared. Approval
				// maps -2→0, 0→1, 2→2. Kinship uses the unclamped map 0→1, 0.85→2, so a kinship of
				// 1 yields about 2.18. When the actor is master of the target, the size ratio maps
				// 0→1, 0.5→0.5 and 0.6→0, so a target with 3 systems against the actor's 10 gives
				// 0.7. Other factions are scored by political stance, with 0→0 and 1→0.5.
				this.AddChildNode(new ActionIfPossibleNode(this.Game, new Square(new Multiply(new ThreePointMapClamp(new AdjSumMutualApprovals(this.Game, "Actor", "TargetFaction"), -2, 0, 2, 0, 1, 2),
					new LinearMap(new AdjKinshipFactor(this.Game, "Actor", "TargetFaction"), 0, 0.85f, 1, 2),
					          new IfThenElse("Is Vassal?",
					                         context => CoreDom.Traversal.IsMaster(context.GetFaction("Actor"), context.GetFaction("TargetFaction")),
					                         new ThreePointMapClamp(new GetValueCalc("Size of Vassal Relative to Me",
					                                                                 context => (float)context.GetFaction("TargetFaction").SystemList.Count() / context.GetFaction("Actor").SystemList.Count()),
					                                                0, 0.5f, 0.6f, 1f, 0.5f, 0),
					                         new LinearMapClamp(new PoliticalStanceCalc(this.Game, "Actor", "TargetFaction"), 0, 1, 0, 0.5f)))),
					context => new NegotiationAIAction(this.Game, context.GetCharacter("Actor"), context.GetCharacter("TargetFaction"),
					                                                                             RevisedGiveSystemNegotiable.Get(this.Game,
						                                                                                                        context.GetCharacter("Actor"),
						                                                                                                        context.GetCharacter("TargetFaction"),
						                                                                                                        NegotiableType.Offer,
						                                                                                                        context.GetStarSystem("TargetSystem"))
				)));

				// This fallback keeps the system and scores (1 − DirectVassalPenalty)², so a
				// penalty of 0.4 gives 0.36, and higher penalties make keeping the system less
				// likely.
				this.AddChildNode(new SuccessNode(this.Game, "Keep System", new Square(new OneMinusX(new DirectVassalPenalty(this.Game, "Actor")))));
			}

			protected override IEnumerable<Faction> GetElements(Dictionary<string, object> context) {
				// Recipients come from the GiveSystem valid-target list for the current system,
				// and each is stored under "TargetFaction".
				return this.PoliticsDom.GiveSystem.GetValidTargets(context.GetStarSystem("TargetSystem"));
			}

		}

	}
}
