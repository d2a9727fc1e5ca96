/*
 * AI branch through which a character may propose an illicit romance. Candidates are the actor's
 * known characters who are alive and to whom RomanceDom.CanSuggestRomance allows a suggestion.
 * Each candidate is placed in the context as AskedCharacter, and a SuggestIllicitRomanceAction
 * toward them is weighed. A per-element ProbFromMTTH with a five-year mean time gates each
 * candidate. MakeSpecificRomanticProposal supplies the utility from a non-linear sum of many
 * heuristics.
 */
using System.Collections.Generic;
using System.Linq;

using Telmetra.StarDynasties.Engine.AI;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Kinship.AI;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.SocialRank;

namespace Telmetra.StarDynasties.Engine.RomanceSys {
	internal class ConsiderMakingRomanceProposals : ProbabilityNode {
		private const float NodeMTTHInYears = 5f;

		public ConsiderMakingRomanceProposals(Game game) : base(game, new ConsiderMakingEachRomanticProposal(game)) {}

		private class ConsiderMakingEachRomanticProposal : ForEachSequenceNode<Character> {
			private PersonalDom Personal;
			private RomanceDom RomanceDom;

			/// <summary>
			/// The five-year constant used here is the same one the utility below multiplies by.
			/// </summary>
			public ConsiderMakingEachRomanticProposal(Game game) : base(game, new Heuristics.ProbFromMTTH(TimeDom.YearsToTicks(NodeMTTHInYears)), "AskedCharacter", new ProbabilityNode(game, new MakeSpecificRomanticProposal(game))) {
				this.Personal = this.Game.Domains.Get<PersonalDom>();
				this.RomanceDom = this.Game.Domains.Get<RomanceDom>();
			}

			protected override IEnumerable<Character> GetElements( Dictionary<string, object> context ) {
				Character actor = context.GetCharacter("Actor");
				// Where filters lazily, so only characters that pass both checks ever reach the
				// action node.
				return actor.KnownCharacterList.Where(c => c.IsAlive() && this.RomanceDom.CanSuggestRomance(actor, c));
			}

			/// <summary>
			/// Notes on the terms below. With no spouse in the context, a flat -0.5 is used;
			/// otherwise mutual approvals with the spouse map -2, 0 and 2 to -1, 0 and 1. The
			/// social-rank term maps the actor's rank minus the asked character's rank. The later
			/// kinship term tops out at 1 when the actor already loves the asked character and at 3
			/// otherwise. The two YearsSinceLastAction terms use SuggestIllicitRomanceAction and
			/// EndRomanceAction toward the same person as templates.
			/// </summary>
			private class MakeSpecificRomanticProposal : ActionIfPossibleNode {
				public MakeSpecificRomanticProposal(Game game) :
					base(game, (context => new SuggestIllicitRomanceAction(game, context.GetCharacter("Actor"),
						context.GetCharacter("AskedCharacter")))) {
					// The non-linear sum of the terms, set against a ten-year span, is multiplied
					// by the five-year interval in ticks. Each map term pairs input anchors with
					// output values. For example, the sexual-compatibility term gives 4 at 0 and 0
					// at 1, so 2 at a value of 0.5.
					this.Utility = new Multiply(TimeDom.YearsToTicks(ConsiderMakingRomanceProposals.NodeMTTHInYears),
							new ProbNonLinearSum(1, TimeDom.YearsToTicks(10), 2.5f,
								new ConstantValue(2.5f),
								new LinearMapClamp(new Heuristics.AreSexuallyCompatible(game, "Actor", "AskedCharacter"), 0, 1, 4, 0),		// Bonus for being sexually compatible
								new ThreePointMap(new AdjApprovalTo(game, "Actor", "AskedCharacter"), 0, 0.2f, 1, 3f, 0, -3),
								new ThreePointMap(new ApprovalTo(game, "AskedCharacter", "Actor"), -1, 0, 1, 1, 0, -1),
								new IfThenElse("Likelier if actor aware they are the love interest", delegate(Dictionary<string, object> c) {
									// Returns false as soon as the actor, the asked character or
									// its Love component is missing. The -1 term therefore applies
									// only when the asked character loves the actor and
									// IsAwareOfLoveInterest(actor) holds.
									Character actor = c.GetCharacter("Actor");
									if(actor == null) return false;

									Character askedCharacter = c.GetCharacter("AskedCharacter");
									if(askedCharacter == null) return false;

									Love loveObj = askedCharacter.Get<Love>();
									if(loveObj == null) return false;

									return (loveObj.LovedCharacter == actor && loveObj.IsAwareOfLoveInterest(actor));
								}, new ConstantValue(-1f)),
								new IfThenElse(context => context["Spouse"] == null, new ConstantValue(-0.5f),
									new ThreePointMapClamp(new AdjSumMutualApprovals(this.Game, "Actor", "Spouse"), -2, 0f, 2, -1, 0f, 1)),
								  new ThreePointMapClamp(
									new Sum(new SocialRankHeuristic(this.Game, "Actor"),
											  new Multiply(-1, new SocialRankHeuristic(this.Game, "AskedCharacter"))),
									-1, 0f, 1, 6, -0.25f, 1),
								new ThreePointMapClamp(new Heuristics.ContactTo(this.Game, "Actor", "AskedCharacter"), 0, 0.5f, 1, 2, 0.5f, 0),
								new LinearMapClamp(new AdjKinshipFactor(this.Game, "Actor", "AskedCharacter", false), 0, 1, 0, 1.5f),
								new IfThenElse(context => context.GetCharacter("Actor").Get<Love>()?.LovedCharacter == context.GetCharacter("AskedCharacter"),
									new LinearMapClamp(new AdjKinshipFactor(this.Game, "Actor", "AskedCharacter", true), 0, 1, 0, 1),
									new LinearMapClamp(new AdjKinshipFactor(this.Game, "Actor", "AskedCharacter", true), 0, 1, 0, 3)),
								new LinearMapClamp(new HasTrait<RuleBreaker>(this.Game, "Actor"), -1, 1, 0.25f, -0.25f),												// Rule breakers more likely to propose / enter relationships in general
								new LinearMapClamp(new Heuristics.YearsSinceLastAction(context => new SuggestIllicitRomanceAction(game, context.GetCharacter("Actor"), context.GetCharacter("AskedCharacter")), false), 0, 2.5f, 2, 0),	// More years since last few action => more likely to hit on someone
								new LinearMapClamp(new Heuristics.YearsSinceLastAction(context => new EndRomanceAction(game, context.GetCharacter("Actor"), context.GetCharacter("AskedCharacter")), false), 0, 2, 2, 0)));	// More years since last romance ending => more likely to hit on someone
				}
			}
		}
	}
}
