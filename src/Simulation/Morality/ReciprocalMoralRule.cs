/*
 * Applies a rule to an existing social debt, such as forgiving, repaying or punishing it. The
 * reciprocal type selects the base rule Name, and with it every text key, plus a phrase used in
 * outcome text. The debt is added to the text parameters as "ReciprocalDebt". PostProcess reduces
 * the debt by the rule's strength, and the debt is removed once it reaches zero.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Components;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality {
	/// <summary>
	/// Every value needs an entry in both maps below, or the constructor or AppendOutcomeText
	/// throws KeyNotFoundException.
	/// </summary>
	internal enum ReciprocalMoralRuleType {
		Forgiveness,
		Repayment,
		Redemption,
		Ingratitude,
		Punishment,
		NegatingGoodwill,
		Justice
	}

	internal class ReciprocalMoralRule : MoralRule {
		/// <summary>
		/// These names become the base Name, so they prefix the ".Description",
		/// ".OpinionDescription" and ".ModifierImpact" keys.
		/// </summary>
		static Dictionary<ReciprocalMoralRuleType, string> RuleTypeNameMap = new Dictionary<ReciprocalMoralRuleType, string>{
			{ReciprocalMoralRuleType.Forgiveness, "Morality.ReciprocalMoralRule.Forgiveness"},
			{ReciprocalMoralRuleType.Repayment, "Morality.ReciprocalMoralRule.Repayment"},
			{ReciprocalMoralRuleType.Redemption, "Morality.ReciprocalMoralRule.Redemption"},
			{ReciprocalMoralRuleType.Ingratitude, "Morality.ReciprocalMoralRule.Ingratitude"},
			{ReciprocalMoralRuleType.Punishment, "Morality.ReciprocalMoralRule.Punishment"},
			{ReciprocalMoralRuleType.NegatingGoodwill, "Morality.ReciprocalMoralRule.NegatingGoodwill"},
			{ReciprocalMoralRuleType.Justice, "Morality.ReciprocalMoralRule.Justice"}
		};

		/// <summary>
		/// Each phrase ends in a space because the debt's own text follows it directly.
		/// </summary>
		static Dictionary<ReciprocalMoralRuleType, string> RuleTypeSentencePartPrefixMap = new Dictionary<ReciprocalMoralRuleType, string> {
			{ReciprocalMoralRuleType.Forgiveness, "forgiving "},
			{ReciprocalMoralRuleType.Repayment, "in repayment for "},
			{ReciprocalMoralRuleType.Redemption, "atoning for "},
			{ReciprocalMoralRuleType.Ingratitude, "despite "},
			{ReciprocalMoralRuleType.Punishment, "in retaliation for "},
			{ReciprocalMoralRuleType.NegatingGoodwill, "negating the goodwill from "},
			{ReciprocalMoralRuleType.Justice, "delivering justice for "}
		};

		[PersistableProperty]
		public SocialDebt Debt { get; private set; }

		[PersistableProperty]
		public ReciprocalMoralRuleType ReciprocalRuleType { get; private set; }
		
		/// <summary>
		/// Strength goes to the base class, where its sign, read against the outcome's act type,
		/// decides mitigation.
		/// </summary>
		public ReciprocalMoralRule(Game game, SocialDebt debt, int strength, ReciprocalMoralRuleType ruleType) : base(game, RuleTypeNameMap[ruleType], strength) {
			Debt = debt;
			ReciprocalRuleType = ruleType;
		}

		protected override void ExtendTextGenerationDictionary(Dictionary<string, object> parameterDictionary) {
			base.ExtendTextGenerationDictionary(parameterDictionary);
			// Written on every dictionary request, because the base class runs this hook even when
			// the dictionary is cached.
			parameterDictionary["ReciprocalDebt"] = Debt;
		}

		public override void PostProcess() {
			// Only the absolute value of Strength is used. Example: debt -5 with rule strength 2
			// leaves -3, and strength 5 or more removes the debt.
			this.Debt.ReduceAndRemoveIfZero(this.Strength);
		}

		public override void AppendOutcomeText(LazyText text, TextContext context) {
			text.Append(RuleTypeSentencePartPrefixMap[ReciprocalRuleType], Debt);
		}
	}
}
