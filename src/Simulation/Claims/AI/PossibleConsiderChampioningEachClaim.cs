/*
 * Builds an AI decision tree in which a character occasionally considers championing each claim of
 * type T that it can champion, either by pressing the claim directly or by making a demand of one
 * of its demand targets. The root probability node wraps a selector whose chance comes from a mean
 * time given in years and converted to ticks. The selector's first child loops over the claims,
 * and its second is a success fallback. Each level writes keys into the shared context dictionary
 * ("Claim", "Claimant", "CurrentController", "DemandTarget", "Loser"), and the per-permutation
 * utility at the leaves reads them. SetPerPermutationUtility travels down the same path and
 * rebuilds the leaf action nodes, so it depends on every child list keeping the order in which
 * children were added.
 */
using System.Linq;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.AI {
	class PossibleConsiderChampioningEachClaim<T> : ProbabilityNode
		where T : Claim 
	{
		readonly SelectorNode Selector;

		public PossibleConsiderChampioningEachClaim(Game game, float mtthInYears, ICalculationNode perPermutationUtility)
			: base(game)
		{
			// The root's own utility is a constant 1. The per-permutation utility is handed only
			// to the leaf action nodes.
			this.Utility = new ConstantValue(1);

			// Child order matters here: SetPerPermutationUtility reaches the claim loop as
			// Selector.Children.First(), so the success node must stay second.
			Selector = new SelectorNode(this.Game, new Heuristics.ProbFromMTTH(TimeDom.YearsToTicks(mtthInYears)));
			Selector.AddChildNode(new ConsiderChampioningEachClaim<T>(game, perPermutationUtility));
			Selector.AddChildNode(new SuccessNode(this.Game, "Considered All Claims"));
			this.AddChildNode(Selector);
		}

		/// <summary>
		/// Forwards the new utility through ConsiderChampioningEachClaim and ConsiderEachClaim to
		/// both leaves. The cast throws if the selector's first child is anything else.
		/// </summary>
		public void SetPerPermutationUtility(ICalculationNode utility) {
			((ConsiderChampioningEachClaim<T>)Selector.Children.First()).SetPerPermutationUtility(utility);
		}

		/// <summary>
		/// Binds each championable claim under the context key "Claim" and runs ConsiderEachClaim
		/// for it.
		/// </summary>
		internal class ConsiderChampioningEachClaim<U> : ForEachSelectorNode<U>
			where U : Claim 
		{
			readonly ClaimsDom ClaimsDom;

			public ConsiderChampioningEachClaim(Game game, ICalculationNode perPermutationUtility)
				: base(game, "Claim", new ConsiderEachClaim(game, perPermutationUtility))
			{
				this.ClaimsDom = this.Game.Domains.Get<ClaimsDom>();
			}

			protected override IEnumerable<U> GetElements(Dictionary<string, object> context) {
				Character character = context.GetCharacter("Actor");
				// OfType<U> drops claims of other Claim subclasses, so the type argument narrows
				// which claims the whole tree examines.
				return this.ClaimsDom.Pressing.GetChampionableClaims(character).OfType<U>();
			}

			protected override void ModifyContext(Dictionary<string, object> context, U claim) {
				// Exposes the claim's controller and current exerciser to utility calculations for
				// this iteration.
				context["Claimant"] = claim.ClaimantController;
				context["CurrentController"] = claim.CurrentExerciser;
			}

			public void SetPerPermutationUtility(ICalculationNode utility) {
				((ConsiderEachClaim)this.ChildList[0]).SetPerPermutationUtility(utility);
			}
		}

		/// <summary>
		/// Offers two ways to champion the same claim: pressing directly as child 0 and demanding
		/// from a target as child 1. SetPerPermutationUtility relies on these indexes.
		/// </summary>
		class ConsiderEachClaim : SelectorNode {
			public ConsiderEachClaim(Game game, ICalculationNode perPermutationUtility)
				: base(game)
			{
				this.AddChildNode(new ConsiderPressingDirectly(this.Game, perPermutationUtility));
				this.AddChildNode(new ConsiderEachDemandTarget(this.Game, perPermutationUtility));
			}

			/// <summary>
			/// Appends the current context claim in parentheses so that the node names for
			/// different claims can be told apart.
			/// </summary>
			public override LazyText GetName(Dictionary<string, object> context) {
				LazyText name = LazyText.Get(base.GetName(context));
				name.Append(" (", context["Claim"], ")");
				return name;
			}

			public void SetPerPermutationUtility(ICalculationNode utility) {
				((ConsiderPressingDirectly)this.ChildList[0]).SetPerPermutationUtility(utility);
				((ConsiderEachDemandTarget)this.ChildList[1]).SetPerPermutationUtility(utility);
			}
		}

		class ConsiderPressingDirectly : ProbabilityNode, IContextModifier {
			readonly ClaimsDom ClaimsDom;

			/// <summary>
			/// Pressing directly means the actor is also its own demand target. The node's own
			/// utility is a constant, as the per-permutation utility reads DemandTarget and Loser,
			/// which only this node's ModifyContext sets.
			/// </summary>
			public ConsiderPressingDirectly(Game game, ICalculationNode perPermutationUtility)
				: base(game, new ConstantValue(1), new ActionNode(game, perPermutationUtility, c => new ChampionAction(
					game: game,
					actor: c.GetCharacter("Actor"),
					targetCharacter: c.GetCharacter("Actor"),
					claim: (Claim)c["Claim"]
				)))
			{
				this.ClaimsDom = this.Game.Domains.Get<ClaimsDom>();
			}

			public void SetPerPermutationUtility(ICalculationNode perPermutationUtility) {
				// Replaces the leaf with a new ActionNode built like the constructor's, so the
				// action still targets the actor itself.
				this.ChildList[0] = new ActionNode(this.Game, perPermutationUtility, c => new ChampionAction(
					game: this.Game,
					actor: c.GetCharacter("Actor"),
					targetCharacter: c.GetCharacter("Actor"),
					claim: (Claim)c["Claim"]
				));
			}

			public void ModifyContext(Dictionary<string, object> context) {
				Claim claim = (Claim)context["Claim"];
				Character actor = context.GetCharacter("Actor");

				context["DemandTarget"] = context.GetCharacter("Actor");
				// Loser is null when this actor cannot press the claim directly, so any utility
				// that reads it must accept null.
				context["Loser"] = this.ClaimsDom.Pressing.CanPressDirectly(claim, actor)
					? this.ClaimsDom.Pressing.GetPressDirectlyLoser(claim, actor)
					: null;
			}
		}

		/// <summary>
		/// Binds each of the claim's demand targets for this actor as "DemandTarget", then runs
		/// ConsiderMakingDemand for it.
		/// </summary>
		class ConsiderEachDemandTarget : ForEachSelectorNode<Character> {
			readonly ClaimsDom ClaimsDom;

			public ConsiderEachDemandTarget(Game game, ICalculationNode perPermutationUtility)
				: base(game, "DemandTarget", new ConsiderMakingDemand(game, perPermutationUtility))
			{
				this.ClaimsDom = this.Game.Domains.Get<ClaimsDom>();
			}

			protected override IEnumerable<Character> GetElements(Dictionary<string, object> context) {
				return this.ClaimsDom.Pressing.GetDemandTargets((Claim)context["Claim"], context.GetCharacter("Actor"));
			}

			protected override void ModifyContext(Dictionary<string, object> context, Character element) {
				// Here Loser depends on the chosen target, unlike the direct case, where it
				// depends only on the claim and the actor.
				context["Loser"] = this.ClaimsDom.Pressing.GetUltimateLoserIfPressedSuccessfully((Claim)context["Claim"], element, context.GetCharacter("Actor"));
			}

			public void SetPerPermutationUtility(ICalculationNode utility) {
				((ConsiderMakingDemand)this.ChildList[0]).SetUtility(utility);
			}
		}

		/// <summary>
		/// The demand leaf uses ActionIfPossibleNode rather than the plain ActionNode of
		/// ConsiderPressingDirectly, and it passes null as its own utility.
		/// </summary>
		class ConsiderMakingDemand : ProbabilityNode {
			public ConsiderMakingDemand(Game game, ICalculationNode perPermutationUtility)
				: base(game, null, new ActionIfPossibleNode(game, perPermutationUtility, c => new ChampionAction(
					game: game,
					actor: c.GetCharacter("Actor"),
					targetCharacter: c.GetCharacter("DemandTarget"),
					claim: (Claim)c["Claim"]
				)))
			{
			}

			public void SetUtility(ICalculationNode perPermutationUtility) {
				// Rebuilds the leaf with the new utility. The action still targets the context's
				// DemandTarget.
				this.ChildList[0] = new ActionIfPossibleNode(this.Game, perPermutationUtility, c => new ChampionAction(
					game: this.Game,
					actor: c.GetCharacter("Actor"),
					targetCharacter: c.GetCharacter("DemandTarget"),
					claim: (Claim)c["Claim"]
				));
			}
		}
	}
}
