/*
 * Two calculation-tree nodes turn a character's standing on one trait type T into a number for AI
 * scoring. Each node finds the character in the evaluation context under a stored key and reads
 * its EntityTraits component. It checks T first, then T's opposite. HasTrait yields 1, -1 or 0.
 * TraitToMultiplier yields a tunable multiplier, its reciprocal, or the neutral 1. Both resolve
 * the Trait instance once, at construction, through the TraitDom domain, so that domain must
 * already be registered when the nodes are built.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Traits.AI
{
	class HasTrait<T> : CalculationNode where T : Trait
	{
		private readonly TraitDom TraitDom;
		private readonly string CharKey;
		private readonly Trait Trait;

		public HasTrait(Game game, string charKey) : base(game)
		{
			CharKey = charKey;
			TraitDom = Game.Domains.Get<TraitDom>();
			// The resolved instance is used only for label text. Value lookups go through the
			// generic Is<T> and IsOpposedTo<T> checks.
			Trait = TraitDom.GetTrait<T>();
		}

		public override LazyText GetName(Dictionary<string, object> context)
		{
			var name = LazyText.Get();

			// Without an opposed trait the node is a yes/no check, so the label shows the [0,1]
			// range. Otherwise the label spells out the three-way encoding.
			if (Trait.OpposedTrait == null)
			{
				name.Append("Is ", context.GetCharacter(CharKey), " " + Trait.Text + "? [0,1]");
			}
			else
			{
				name.Append(context.GetCharacter(CharKey), " - " + Trait.Text + " (1) vs " + Trait.OpposedTrait.Text + " (-1) vs None (0)");
			}
			return name;
		}

		public override float GetValue(Dictionary<string, object> context)
		{
			// This is a direct cast, so the context entry under CharKey must be a Character or the
			// call throws.
			var entityTraits = ((Character)context[CharKey]).Get<EntityTraits>();
			if (entityTraits != null)
			{
				// Matching is tested before opposition, so if both checks held the result would be
				// 1.
				if (entityTraits.Is<T>())
				{
					return 1;
				}

				if (entityTraits.IsOpposedTo<T>())
				{
					return -1;
				}
			}

			return 0;
		}
	}

	class TraitToMultiplier<T>: CalculationNode where T : Trait
	{
		private readonly TraitDom TraitDom;
		private readonly string CharKey;
		private readonly Trait Trait;
		readonly CalcParam MatchingMultiplier = new CalcParam("MatchingMultiplier");
		readonly CalcParam OpposedMultiplier = new CalcParam("OpposedMultiplier");

		public TraitToMultiplier(Game game, string charKey, float matchingMultiplier) : base(game)
		{
			CharKey = charKey;
			TraitDom = Game.Domains.Get<TraitDom>();
			Trait = TraitDom.GetTrait<T>();
			MatchingMultiplier.Value = matchingMultiplier;
			// The opposed value is the reciprocal, so a multiplier of 2 gives 0.5 for the opposite
			// trait, and the two cancel when multiplied together. A zero argument makes this value
			// infinite.
			OpposedMultiplier.Value = 1/matchingMultiplier;
			AddParams(MatchingMultiplier, OpposedMultiplier);

			if (Trait.OpposedTrait == null)
			{
				// Unlike HasTrait, the name is fixed at construction and uses the raw context key,
				// not the character's display name.
				Name = "Is " + CharKey + " " + Trait.Text + "?";
			}
			else
			{
				Name = CharKey + " - " + Trait.Text + " vs " + Trait.OpposedTrait.Text;
			}
		}

		public override float GetValue(Dictionary<string, object> context)
		{
			var entityTraits = ((Character)context[CharKey]).Get<EntityTraits>();
			if (entityTraits != null)
			{
				if (entityTraits.Is<T>())
				{
					return MatchingMultiplier.Value;
				}

				if (entityTraits.IsOpposedTo<T>())
				{
					return OpposedMultiplier.Value;
				}
			}

			// For a multiplier, 1 is neutral. Characters with neither trait, or with no
			// EntityTraits, leave the product unchanged.
			return 1;
		}
	}
}
