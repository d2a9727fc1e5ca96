/*
 * Drives the AI's choice of which secrets to cover up. GetElements yields each known secret the
 * actor helped perpetrate, but only if the actor can pay the cover-up's money cost. The base
 * sequence node stores each element in the context under "Secret". For each one, a ProbabilityNode
 * wraps CoverUpSpecificSecret, which builds a CoverUpSecretActionType for the actor and that
 * secret. Its utility weighs money prudency, the secret's discovery difficulty and its severity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.MoneyPrudency;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Actions;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.AI
{
	/// <summary>
	/// Considers covering up each crime perpetrated by the actor.
	/// </summary>
	internal class ConsiderCoveringUpEachSecret : ForEachSequenceNode<Secret>
	{
		public ConsiderCoveringUpEachSecret(Game game)
			: base(game, new ConstantValue(1), "Secret", new ProbabilityNode(game, new CoverUpSpecificSecret(game)))
		{
		}

		protected override IEnumerable<Secret> GetElements(Dictionary<string, object> context)
		{
			var actor = context.GetCharacter("Actor");

			// Only the money part of CoverUpSecretActionType's cost is checked here. An actor
			// poorer than MoneyCost gets an empty sequence, so no cover-up is weighed at all.
			if (actor.Get<CharacterEconomy>().Wealth >= CoverUpSecretActionType.MoneyCost.Money)
			{
				// Let's create a limited list of secrets that we know.
				var knownSecrets = actor.Get<CharacterSecrets>().KnownSecretList.Where(s => s.PerpetratorList.Contains(actor));

				// test if each secret should be covered up
				return knownSecrets;
			}
			else
				return Enumerable.Empty<Secret>();
		}

		/// <summary>
		/// Uses MoneyPrudency, DifficultyToDiscover and HowBadIsTheSecret, mapped in a nice non-linear way to its ProbabilityNode parent.
		/// </summary>
		private class CoverUpSpecificSecret : ActionIfPossibleNode
		{
			public CoverUpSpecificSecret(Game game)
				: base(game, c => new CoverUpSecretActionType(game, c.GetCharacter("Actor"), (Secret)c["Secret"]))
			{
				// Both mappings read the secret placed in the context. Severity over 0..2 is
				// mapped onto 2..-2. The difficulty's enum index is divided by 3 and then mapped
				// onto -0.5..0.
				this.Utility = new ProbNonLinearSum(
					1f,
					TimeDom.YearsToTicks(5f),
					2f,
					new ThreePointMapClamp(new MoneyPrudency(this.Game, CoverUpSecretActionType.MoneyCost.Money), -1, 0, 1, 0, 1, 3),
					new LinearMapClamp(new GetValueCalc("Secret Difficulty", (c => ((int)((Secret)c["Secret"]).EffectiveDiscoveryDifficulty) / 3f)), 0, 1, -0.5f, 0),
					new LinearMapClamp(new GetValueCalc("How bad the secret is", (c => ((Secret)c["Secret"]).Severity)), 0, 2, 2, -2)
				);
			}
		}
	}
}
