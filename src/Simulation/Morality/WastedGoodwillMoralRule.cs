/*
 * Spends part of a favour without giving anything back. The amount is held in StrengthToWaste,
 * while the base Strength stays 0. So visibility in outcome analysis and the icon count both
 * depend on StrengthToWaste, and the icon is always the mitigated favour icon. PostProcess reduces
 * the favour by that amount.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality {
	internal class WastedGoodwillMoralRule : MoralRule {
		[PersistableProperty]
		public SocialDebt Favour { get; private set; }

		[PersistableProperty]
		public int StrengthToWaste { get; private set; }

		/// <summary>
		/// Needed because the base check would always see a Strength of 0.
		/// </summary>
		public override bool IsShownInOutcomeAnalysis { get { return this.StrengthToWaste != 0; } }

		public WastedGoodwillMoralRule(Game game, SocialDebt favour, int strengthToWaste) : base(game, "Morality.WastedGoodwillMoralRule") {
			this.Favour = favour;
			this.StrengthToWaste = strengthToWaste;
		}

		protected override void ExtendTextGenerationDictionary(Dictionary<string, object> parameterDictionary) {
			base.ExtendTextGenerationDictionary(parameterDictionary);
			parameterDictionary["ReciprocalDebt"] = Favour;
		}

		public override void PostProcess() {
			// Removes the favour when StrengthToWaste is equal to or greater than its remaining
			// magnitude.
			this.Favour.ReduceAndRemoveIfZero(StrengthToWaste);
		}

		public override void AppendTo(LazyText text, TextContext context) {
			AppendStrengthPrefix(text, MoralRule.FavourMitigatedElement, Math.Abs(this.StrengthToWaste));
			// Uses the outcome's creation time, keeping only visibility from the caller's context.
			this.Game.ParsingManager.AppendParsedTextByKey(this.Name + ".Description", GetTextGenerationDictionary(),
				new TextContext(context.ForceVisibility, this.MoralActOutcome.CreatedTime), text);
		}

		public override void AppendOutcomeText(LazyText text, TextContext context) {
			text.Append("wasting the goodwill from ", Favour);
		}
	}
}
