/*
 * AI branch through which a character may end romances. It walks each romantic partner of the
 * actor returned by AppendRomanticPartners and stores that partner in the context as
 * TargetCharacter. It then weighs an EndRomanceAction against that partner. The outer
 * ProbabilityNode and a per-element chance from ProbFromMTTH, with a one-year mean time, gate the
 * walk. Each partner then gets its own ProbabilityNode, whose utility comes from
 * EndSpecificRomance.
 */
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine.AI;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;

namespace Telmetra.StarDynasties.Engine.RomanceSys {
	internal class ConsiderEndingRomanticRelationships : ProbabilityNode {
		private const float NodeMTTHInYears = 1f;

		public ConsiderEndingRomanticRelationships(Game game) : base(game, new ConsiderEndingEachRomance(game)) {}

		private class ConsiderEndingEachRomance : ForEachSequenceNode<Character> {
			private RomanceDom Romance;

			/// <summary>
			/// NodeMTTHInYears is converted to ticks both here and in EndSpecificRomance, so
			/// changing the constant affects both.
			/// </summary>
			public ConsiderEndingEachRomance(Game game) : base(game, new Heuristics.ProbFromMTTH(TimeDom.YearsToTicks(NodeMTTHInYears)), "TargetCharacter", new ProbabilityNode(game, new EndSpecificRomance(game))) {
				this.Romance = this.Game.Domains.Get<RomanceDom>();
			}

			protected override IEnumerable<Character> GetElements( Dictionary<string, object> context ) {
				return this.Romance.AppendRomanticPartners(context.GetCharacter("Actor"), null);
			}

			private class EndSpecificRomance : ActionIfPossibleNode {
				public EndSpecificRomance(Game game) :
					base(game, (context => new EndRomanceAction(game, context.GetCharacter("Actor"),
						context.GetCharacter("TargetCharacter")))) {

					RomanceDom romance = this.Game.Domains.Get<RomanceDom>();

					// Six factors feed the estimate: the actor's approval of the target, the
					// target's approval of the actor, the mutual approvals of actor and spouse,
					// the Kind and RuleBreaker traits, and whether the romance is already
					// revealed. A revealed romance selects 0.1 over 1. For the first factor, the
					// anchors pair approvals of -1, 0.1 and 1 with 0, 1 and 50.
					this.Utility = new Heuristics.ProbFromMTTH(1f / TimeDom.YearsToTicks(ConsiderEndingRomanticRelationships.NodeMTTHInYears), 15f,
						new ICalculationNode[] {
						new ThreePointMapClamp(new AdjApprovalTo(game, "Actor", "TargetCharacter"), -1f, 0.1f, 1f,
							0f, 1f, 50f),
						new ThreePointMapClamp(new ApprovalTo(game, "TargetCharacter", "Actor"), -1f, 0.1f, 1f, 0.5f,
							1f, 5f),
						new ThreePointMapClamp(new AdjSumMutualApprovals(this.Game, "Actor", "Spouse"), -2f, 0.5f, 2f, 2f,
							1f, 0.1f),
						new TraitToMultiplier<Kind>(this.Game, "Actor", 1.25f),
						new TraitToMultiplier<RuleBreaker>(this.Game, "Actor", 2),
						new IfThenElse(context => romance.AreInRevealedRomanticRelationship(context.GetCharacter("Actor"), context.GetCharacter("TargetCharacter")), new ConstantValue("Romance Is Public", 0.1f), new ConstantValue("Romance Is Not Public", 1f))
					});
				}
			}
		}
	}
}
