/*
 * AI decision logic that lets the acting character move its faction's tax level one step up or
 * down, or leave it. ManageTaxLevel is a utility selector with a constant utility of 1 over three
 * children: a ProbabilityNode wrapping LowerTaxLevel, one wrapping RaiseTaxLevel, and a
 * SuccessNode named "Tax Level Managed" with a fixed utility of 0.00001. Each action node scores
 * itself with ProbFromMTTH over a sum of trait, vassal approval, infrastructure and timer terms
 * raised to the sixth power. Its GetAction then reads the current level to choose the next one.
 */
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.AI.Calculations;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.AI
{
	internal class ManageTaxLevel
		: UtilitySelectorNode
	{
		public ManageTaxLevel(Game game)
			: base(game, new ConstantValue(1f))
		{
			AddChildNode (new ProbabilityNode (Game, new LowerTaxLevel (Game)));
			AddChildNode (new ProbabilityNode (Game, new RaiseTaxLevel (Game)));
			AddChildNode (new SuccessNode (Game, "Tax Level Managed", new ConstantValue (0.00001f)));
		}

		private class RaiseTaxLevel
			: ActionNode
		{
			public RaiseTaxLevel(Game game)
				: base (game, (ICalculationNode) null)
			{
				// The base receives a null calculation, and Utility is built here instead from
				// nodes that use Game. Raising the summed terms to the power 6 shrinks small sums
				// and inflates large ones: a sum of 0.5 becomes about 0.016, and 1.5 becomes about
				// 11.4.
				Utility = new Heuristics.ProbFromMTTH (1f, 20f,
					new Power (new Sum (
						// Greedy need to be RAISED
						new CommentCalc ("Raise threshold if jump is from Med->High", new TaxLevelCalc (Game, "Actor")),
						new LinearMap (new HasTrait<Greedy> (Game, "Actor"), -1f, 1f, 0.2f, -0.2f),

						// Approval matters
						new ThreePointMap (new MedianVassalApproval (Game), -0.2f, 0.2f, 0.6f, 3f, 1.5f, 0f),

						// Higher IL values need this
						new ThreePointMapClamp (new InfrastructureLevelCalc (Game, "Actor"), 1f, 2f, 5f, -2f, -1f, 0f),

						// Random timer
						new LinearMapClamp (new Heuristics.YearsSinceLastAction (
								(c) => new SetTaxLevelAction (Game, c.GetCharacter ("Actor"), null), true),
							0f, 3f, 3f, 0f)),

					// exponent
					new ConstantValue (6f)));
			}

			public override Actions.ICharacterAction GetAction (Dictionary<string, object> context)
			{
				// Low moves to Medium and Medium to High; at High the action is built with a null
				// level.
				var character = context.GetCharacter ("Actor");
				var faction = character.GetFaction();
				if (faction.Get<FactionEconomy> ().TaxLevel == TaxLevel.Low)
					return new SetTaxLevelAction (Game, character, TaxLevel.Medium);
				else if (faction.Get<FactionEconomy> ().TaxLevel == TaxLevel.Medium)
					return new SetTaxLevelAction (Game, character, TaxLevel.High);
				else
					return new SetTaxLevelAction (Game, character, null);
			}
		}

		private class LowerTaxLevel
			: ActionNode
		{
			public LowerTaxLevel(Game game)
				: base (game, (ICalculationNode) null)
			{
				// Built like RaiseTaxLevel, but with 50 instead of 20 as the second ProbFromMTTH
				// argument and no TaxLevelCalc term. Its approval outputs rise (0, 1.5, 3) where
				// RaiseTaxLevel's fall (3, 1.5, 0), and its infrastructure outputs are 2, 1, 0
				// instead of -2, -1, 0.
				Utility = new Heuristics.ProbFromMTTH (1f, 50f, new Power (
						new Sum (
							// Satisfied is required for this
							new LinearMap (new HasTrait<Satisfied> (Game, "Actor"), -1f, 1f, 0.2f, -0.2f),

							// Approval matters
							new ThreePointMap (new MedianVassalApproval (Game), -0.1f, 0.3f, 0.7f, 0f, 1.5f, 3f),

							// Higher IL values allow this
							new ThreePointMapClamp (new InfrastructureLevelCalc (Game, "Actor"), 1f, 2f, 5f, 2f, 1f, 0f),

							// Random timer
							new LinearMapClamp (new Heuristics.YearsSinceLastAction (
									(c) => new SetTaxLevelAction (Game, c.GetCharacter ("Actor"), null), true),
								0f, 2f, 1f, 0f)),

						// exponent
						new ConstantValue (6f)));
			}

			public override Actions.ICharacterAction GetAction (Dictionary<string, object> context)
			{
				// High moves to Medium and Medium to Low; at Low the action is built with a null
				// level.
				var character = context.GetCharacter ("Actor");
				var faction = character.GetFaction();
				if (faction.Get<FactionEconomy> ().TaxLevel == TaxLevel.High)
					return new SetTaxLevelAction (Game, character, TaxLevel.Medium);
				else if (faction.Get<FactionEconomy> ().TaxLevel == TaxLevel.Medium)
					return new SetTaxLevelAction (Game, character, TaxLevel.Low);
				else
					return new SetTaxLevelAction (Game, character, null);
			}
		}
	}
}
