/*
 * Builds an action tree that lets the acting character demand claims it controls. A probability
 * node gates a selector whose first child loops over eligible claims, then over demand targets per
 * claim, and finally tries a DemandAction scored by a per-permutation utility; a success node is
 * the selector's other child. The loops use "Claim" and "DemandTarget" as their keys and add
 * "CurrentController" and "Loser" beside them. SetPerPermutationUtility reaches the innermost node
 * by casting each level's first child, so child order must stay as constructed.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.AI
{
    class PossibleConsiderDemandingEachClaim<T> : ProbabilityNode where T : Claim
    {
        private readonly SelectorNode Selector;

        public PossibleConsiderDemandingEachClaim(Game game,
            float mtthInYears, ICalculationNode perPermutationUtility)
            : base(game, null)
        {
            // Utility is a constant 1, so this node's own weight never varies; timing comes from
            // the selector's MTTH, converted from years to ticks.
            Utility = new ConstantValue(1);

            Selector = new SelectorNode(Game,
                            new Heuristics.ProbFromMTTH((float)TimeDom.YearsToTicks(mtthInYears)));

            // Order matters: SetPerPermutationUtility casts Selector.Children.First() to
            // ConsiderDemandingEachClaim, so adding the success node first would make that cast
            // throw.
            Selector.AddChildNode(new ConsiderDemandingEachClaim<T>(game, perPermutationUtility));
            Selector.AddChildNode(new SuccessNode(Game, "Considered All Claims"));

            AddChildNode(Selector);
        }
        /// <summary>
        /// Can be called after construction to replace the utility given to the constructor; it
        /// rebuilds the innermost ActionIfPossibleNode rather than editing it.
        /// </summary>
        public void SetPerPermutationUtility(ICalculationNode utility)
        {
            ((ConsiderDemandingEachClaim<T>)Selector.Children.First()).SetPerPermutationUtility(utility);
        }

        internal class ConsiderDemandingEachClaim<U> : ForEachSelectorNode<U> where U : Claim
        {
            private readonly ClaimsDom ClaimsDom;
            public ConsiderDemandingEachClaim(Game game, ICalculationNode perPermutationUtility)
                : base(game, "Claim",
                    new ConsiderEachDemandTarget(game, perPermutationUtility))
            {
                ClaimsDom = Game.Domains.Get<ClaimsDom>();
            }

            protected override IEnumerable<U> GetElements(Dictionary<string, object> context)
            {
                var actor = context.GetCharacter(CoreDom.ActorKey);
                var claims = actor.Get<CharacterClaims>();
                // An actor with no CharacterClaims component yields no claims, so this level has
                // nothing to select.
                if (claims == null)
                    return Enumerable.Empty<U>();

                // Keeps only claims the actor controls that are of type U and that
                // Pressing.CanDemand allows for this actor.
                return claims.GetClaimsWhereController().OfType<U>()
                    .Where(c => ClaimsDom.Pressing.CanDemand(c, actor));
            }

            protected override void ModifyContext(Dictionary<string, object> context, U claim)
            {
                // Records the claim's current exerciser under "CurrentController" for the nodes
                // below this level.
                context["CurrentController"] = claim.CurrentExerciser;
            }

            public void SetPerPermutationUtility(ICalculationNode utility)
            {
                ((ConsiderEachDemandTarget)ChildList[0]).SetPerPermutationUtility(utility);
            }
        }

        private class ConsiderEachDemandTarget : ForEachSelectorNode<Character>
        {
            private readonly ClaimsDom ClaimsDom;

            public ConsiderEachDemandTarget(Game game, ICalculationNode perPermutationUtility)
                : base(game, "DemandTarget",
                    new ConsiderMakingDemand(game, perPermutationUtility))
            {
                ClaimsDom = Game.Domains.Get<ClaimsDom>();
            }

            public override LazyText GetName(Dictionary<string,object> context)
            {
                // Appends the claim in parentheses to the base name, so each target entry shows
                // which claim it belongs to.
                var name = LazyText.Get(base.GetName(context));
                name.Append(" (", context["Claim"], ")");
                return name;
            }

            protected override IEnumerable<Character> GetElements(Dictionary<string, object> context)
            {
                // Reads the claim placed in the context by the enclosing loop, so this node only
                // works beneath ConsiderDemandingEachClaim.
                return ClaimsDom.Pressing.GetDemandTargets((Claim)context["Claim"], context.GetCharacter(CoreDom.ActorKey));
            }

            protected override void ModifyContext(Dictionary<string, object> context, Character element)
            {
                // For each target, stores under "Loser" the character that Pressing reports as
                // losing out if the demand on this target succeeds.
                context["Loser"] = ClaimsDom.Pressing.GetUltimateLoserIfPressedSuccessfully((Claim)context["Claim"], element, context.GetCharacter(CoreDom.ActorKey));
            }

            public void SetPerPermutationUtility(ICalculationNode utility)
            {
                ((ConsiderMakingDemand)ChildList[0]).SetUtility(utility);
            }
        }

        private class ConsiderMakingDemand : ProbabilityNode
        {
            public ConsiderMakingDemand(Game game, ICalculationNode perPermutationUtility)
                : base(game, null,
                    new ActionIfPossibleNode(game, perPermutationUtility,
                        c => new DemandAction(game, c.GetCharacter(CoreDom.ActorKey),
                                c.GetCharacter("DemandTarget"), (Claim)c["Claim"], needsDisambiguation: false)))
            {
            }

            public void SetUtility(ICalculationNode perPermutationUtility)
            {
                // Replaces the whole child with a new ActionIfPossibleNode whose DemandAction
                // factory repeats the constructor's, so any change to one must be copied to the
                // other.
                ChildList[0] = new ActionIfPossibleNode(Game, perPermutationUtility,
                        c => new DemandAction(Game, c.GetCharacter(CoreDom.ActorKey),
                                c.GetCharacter("DemandTarget"), (Claim)c["Claim"], needsDisambiguation: false));
            }
        }
    }
}
