/*
 * Binds a signed strength to a moral act outcome, and produces the opinion effect and the rule
 * text for that act. The act type and the sign of Strength together give a MoralRuleType, which
 * chooses the icon. The size of Strength sets how many icons are shown and, through
 * InitialIntensity, how strong the Honour-category opinion is. Text is built from keys prefixed by
 * Name, using a parameter dictionary that merges the outcome's entries with extras added through
 * AddParameter. Subclasses hook in through ExtendTextGenerationDictionary, PostProcess and
 * AppendOutcomeText. The constructor does not set MoralActOutcome, so it must be assigned before
 * RuleType, intensity or text are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality {
	/// <summary>
	/// moral rule that is followed from a moral act and
	/// that has opinion effects from the witnesses of the moral act
	/// </summary>
	internal class MoralRule : IPersistable, IInitializable, IOpinionSource, ITextAppendable {
		private static ILog Log = LogManager.GetLogger(typeof(MoralRule));
		/// <summary>
		/// Debug output for the modifier list is written only when this is true and log4net debug
		/// logging is also enabled.
		/// </summary>
		private static readonly bool IsTraceLoggingEnabled = false;

		/// <summary>
		/// Each rule type has a plain icon and a mitigated icon, and every mitigated icon uses the
		/// UIImportant colour.
		/// </summary>
		internal static readonly SimpleImageRef ThouShaltNotIcon = new SimpleImageRef("morality_shaltnot", ColorLibrary.Negative);
		internal static readonly SimpleImageRef ThouShaltNotMitigatedIcon = new SimpleImageRef("moralityshaltnotmitigated", ColorLibrary.UIImportant);
		internal static readonly SimpleImageRef CrimeIcon = new SimpleImageRef("morality_crime", ColorLibrary.Negative);
		internal static readonly SimpleImageRef CrimeMitigatedIcon = new SimpleImageRef("morality_crimemitigated", ColorLibrary.UIImportant);
		internal static readonly SimpleImageRef ThouShaltIcon = new SimpleImageRef("morality_shalt", ColorLibrary.Positive);
		internal static readonly SimpleImageRef ThouShaltMitigatedIcon = new SimpleImageRef("morality_shaltmitigated", ColorLibrary.UIImportant);
		internal static readonly SimpleImageRef FavourIcon = new SimpleImageRef("morality_favour", ColorLibrary.Positive);
		internal static readonly SimpleImageRef FavourMitigatedIcon = new SimpleImageRef("morality_favourmitigated", ColorLibrary.UIImportant);
		internal static readonly SimpleImageRef BalanceIcon = new SimpleImageRef("morality_balance", RGBColors.White);

		/// <summary>
		/// These elements pair a label with each icon; AppendStrengthPrefix repeats one of them
		/// once per point of strength.
		/// </summary>
		internal static readonly SimpleTextElement ThouShaltNotElement = new SimpleTextElement("Thou Shalt Not", ThouShaltNotIcon);
		internal static readonly SimpleTextElement ThouShaltNotMitigatedElement = new SimpleTextElement("Thou Shalt Not Mitigated", ThouShaltNotMitigatedIcon);
		internal static readonly SimpleTextElement CrimeElement = new SimpleTextElement("Crime", CrimeIcon);
		internal static readonly SimpleTextElement CrimeMitigatedElement = new SimpleTextElement("Crime Mitigated", CrimeMitigatedIcon);
		internal static readonly SimpleTextElement ThouShaltElement = new SimpleTextElement("Thou Shalt", ThouShaltIcon);
		internal static readonly SimpleTextElement ThouShaltMitigatedElement = new SimpleTextElement("Thou Shalt Mitigated", ThouShaltMitigatedIcon);
		internal static readonly SimpleTextElement FavourElement = new SimpleTextElement("Favour", FavourIcon);
		internal static readonly SimpleTextElement FavourMitigatedElement = new SimpleTextElement("Favour Mitigated", FavourMitigatedIcon);
		internal static readonly SimpleTextElement BalanceElement = new SimpleTextElement("Balance", BalanceIcon);

		/// <summary>
		/// These wrap a single element in the same 150% size markup that AppendStrengthPrefix
		/// writes around its repeated icons.
		/// </summary>
		internal static readonly LazyText EmbeddedThouShaltNotIcon = LazyText.Get("<size=150%>", ThouShaltNotElement, "</size>");
		internal static readonly LazyText EmbeddedThouShaltIcon = LazyText.Get("<size=150%>", ThouShaltElement, "</size>");
		internal static readonly LazyText EmbeddedCrimeIcon = LazyText.Get("<size=150%>", CrimeElement, "</size>");
		internal static readonly LazyText EmbeddedFavourIcon = LazyText.Get("<size=150%>", FavourElement, "</size>");
		internal static readonly LazyText EmbeddedBalanceIcon = LazyText.Get("<size=150%>", BalanceElement, "</size>");
		

		/// <summary>
		/// Signed value: its sign, together with the act type, decides whether RuleType is
		/// mitigated, and its absolute value sets the icon count.
		/// </summary>
		[PersistableProperty]
		public int Strength { get; protected set; }

		/// <summary>
		/// initial opinion amount is 6% of the strength of the rule
		/// </summary>
		float IOpinionSource.InitialIntensity { get { return this.Strength * .06f * this.MoralActOutcome.OpinionRatio; } }

		/// <summary>
		/// Parsed lazily from the parameter "&lt;Name&gt;.ModifierImpact" and cached, so the parse
		/// runs once per instance; the result always holds a Honorable or RuleBreaker modifier.
		/// </summary>
		IList<ModifierImpact> IOpinionSource.ModifierImpactList {
			get {
				// The cache is not persisted, so after a load the list is rebuilt on first access.
				if (this.ModifierImpactList == null) {
					EmotionDom emotionDom = this.Game.Domains.Get<EmotionDom>();
					this.ModifierImpactList = emotionDom.ModifierManager.Parse(Parameters.GetString(Name + ".ModifierImpact", null));

					// make sure there is an honor modifier
					if(!this.ModifierImpactList.Any(m => m.Modifier.TokenName == "Honorable" || m.Modifier.TokenName == "RuleBreaker")) {
						// The appended "Honorable++" goes into a new XList built from the parsed
						// entries, not into the list that Parse returned.
						this.ModifierImpactList = new XList<ModifierImpact>(this.ModifierImpactList);
						this.ModifierImpactList.AddRange(emotionDom.ModifierManager.Parse("Honorable++"));
					}
				}

				if(IsTraceLoggingEnabled && Log.IsDebugEnabled) {
					Log.Debug("Retrieving modifier impact list for " + this.ToString());
					Log.Debug(this.ModifierImpactList.ToBulletedList());
				}

				// The read-only view stops callers from changing the cached list.
				return this.ModifierImpactList.AsReadOnlyReuse(); // do not modify the instance
			}
		}
		/// <summary>
		/// Cache for the explicit interface property above; null until the first access.
		/// </summary>
		private XList<ModifierImpact> ModifierImpactList;

		/// <summary>
		/// For ThouShaltNot and Crime acts, strength 0 or above counts as mitigated; for every
		/// other act type, strength 0 or below does. So zero is mitigated in all branches. Example:
		/// a Crime with strength -3 gives ThouShaltNot, and the same crime at 0 gives
		/// ThouShaltNotMitigated.
		/// </summary>
		public MoralRuleType RuleType {
			get {
				if(this.MoralActOutcome.ActType == MoralActType.ThouShaltNot || this.MoralActOutcome.ActType == MoralActType.Crime) {
					if(this.Strength >= 0) {
						return MoralRuleType.ThouShaltNotMitigated;
					}
					return MoralRuleType.ThouShaltNot;
				} else if(this.MoralActOutcome.ActType == MoralActType.ThouShalt) {
					if(this.Strength <= 0) {
						return MoralRuleType.ThouShaltMitigated;
					}
					return MoralRuleType.ThouShalt;
				} else { // cooperation, favor
					if(this.Strength <= 0) {
						return MoralRuleType.FavourMitigated;
					}
					return MoralRuleType.Favour;
				}
			}
		}

		/// <summary>
		/// Rules with zero strength are left out of outcome analysis.
		/// </summary>
		public virtual bool IsShownInOutcomeAnalysis { get { return this.Strength != 0; } }

		/// <summary>
		/// Supplies the act type, opinion ratio, creation time and base text dictionary; it must be
		/// non-null for most members.
		/// </summary>
		[PersistableField]
		internal MoralActOutcome MoralActOutcome;

		/// <summary>
		/// Extra text parameters from AddParameter. They are persisted, and they overwrite outcome
		/// entries that have the same key.
		/// </summary>
		[PersistableField]
		private PersistableDictionary<string, object> TextGenerationDictionaryExtensions;

		/// <summary>
		/// Merged dictionary cache; it is not persisted, and AddParameter clears it so it is
		/// rebuilt.
		/// </summary>
		private Dictionary<string, object> _TextGenerationDictionary;

		/// <summary>
		/// Prefix for the parameter keys ".Description", ".OpinionDescription" and
		/// ".ModifierImpact".
		/// </summary>
		[PersistableField]
		protected string Name;
		/// <summary>
		/// Not persisted; IInitializable.Initialize sets it again after loading.
		/// </summary>
		protected Game Game { get; private set; }

		OpinionCategory IOpinionSource.Category { get { return OpinionCategory.Honour; } }

		public MoralRule(Game game, string name = null, int strength = 0) {
			Game = game;
			Name = name;
			Strength = strength;
		}

		/// <summary>
		/// The rule type is left out when there is no outcome, because RuleType reads the outcome;
		/// example output: "{name, ThouShalt, 2}".
		/// </summary>
		public override string ToString() {
			return "{" + this.Name + ", " + (this.MoralActOutcome == null ? "" : this.RuleType.ToString() + ", ")+ this.Strength.ToString() + "}";
		}

		void IInitializable.Initialize(Game game) {
			Game = game;
		}

		/// <summary>
		/// Uses the outcome's creation time for the text context instead of a caller-supplied time.
		/// </summary>
		LazyText IOpinionSource.GetDescription(bool forceVisibility) {
			return this.Game.ParsingManager.AppendParsedTextByKey(this.Name + ".OpinionDescription", GetTextGenerationDictionary(),
				new TextContext(forceVisibility, this.MoralActOutcome.CreatedTime), null);
		}

		/// <summary>
		/// Unlike the opinion description, this passes the caller's context through unchanged.
		/// </summary>
		public virtual void AppendTo(LazyText text, TextContext context) {
			AppendStrengthPrefix(text);
			this.Game.ParsingManager.AppendParsedTextByKey(this.Name + ".Description", GetTextGenerationDictionary(), context, text);
		}

		/// <summary>
		/// Creates the extension dictionary on first use, and a repeated key replaces the earlier
		/// value. Clearing the cache makes the next GetTextGenerationDictionary call pick up the
		/// change.
		/// </summary>
		public void AddParameter(string key, object value) {
			if(this.TextGenerationDictionaryExtensions == null) {
				this.TextGenerationDictionaryExtensions = new PersistableDictionary<string, object>();
			}
			this.TextGenerationDictionaryExtensions[key] = value;
			this._TextGenerationDictionary = null;
		}

		/// <summary>
		/// Example: numTimes 3 writes three icons inside one 150% size tag, then ": "; numTimes 0
		/// leaves an empty size tag before the colon.
		/// </summary>
		protected void AppendStrengthPrefix(LazyText ruleText, SimpleTextElement icon, int numTimes) {
			ruleText.Append("<size=150%>");
			for(int i = 0; i < numTimes; i++) {
				ruleText.Append(icon);
			}
			ruleText.Append("</size>");
			ruleText.Append(": ");
		}

		/// <summary>
		/// Copies the outcome dictionary and then lays the extensions over it, so the outcome's own
		/// dictionary is not written to.
		/// </summary>
		protected Dictionary<string, object> GetTextGenerationDictionary() {
			if(this._TextGenerationDictionary == null) {
				_TextGenerationDictionary = new Dictionary<string, object>(this.MoralActOutcome.TextGenerationDictionary);
				if(this.TextGenerationDictionaryExtensions != null) {
					foreach(KeyValuePair<string, object> kvp in this.TextGenerationDictionaryExtensions) {
						_TextGenerationDictionary[kvp.Key] = kvp.Value;
					}
				}
			}
			// Runs on every call, including cache hits, so subclass entries are written into the
			// cached dictionary again each time.
			ExtendTextGenerationDictionary(this._TextGenerationDictionary);
			return this._TextGenerationDictionary;
		}

		protected virtual void ExtendTextGenerationDictionary(Dictionary<string, object> parameterDictionary) { }

		/// <summary>
		/// The base does nothing; subclasses apply their effect on a social debt here.
		/// </summary>
		public virtual void PostProcess() { }

		public virtual void AppendOutcomeText(LazyText text, TextContext context) { }

		/// <summary>
		/// Crime acts share the ThouShaltNot rule types but get crime icons instead.
		/// </summary>
		private void AppendStrengthPrefix(LazyText ruleText) {
			SimpleTextElement icon;

			// from the perspective of the actor, it is a rule that the other character could demand favor
			if(this.RuleType == MoralRuleType.ThouShaltNot) { // many rules have negative intensity
				icon = this.MoralActOutcome.ActType == MoralActType.Crime ? CrimeElement : ThouShaltNotElement;
			} else if(this.RuleType == MoralRuleType.ThouShaltNotMitigated) { // positive intensity
				icon = this.MoralActOutcome.ActType == MoralActType.Crime ? CrimeMitigatedElement : ThouShaltNotMitigatedElement;
			} else if(this.RuleType == MoralRuleType.ThouShalt) { // some positive like cooperation or thoushalt
				icon = ThouShaltElement;
			} else if(this.RuleType == MoralRuleType.ThouShaltMitigated) {
				icon = ThouShaltMitigatedElement;
			} else if(this.RuleType == MoralRuleType.Favour) {
				icon = FavourElement;
			} else { // FavourMitigated
				icon = FavourMitigatedElement;
			}
			// The absolute value lets negative-strength prohibitions show a positive icon count;
			// for example, a crime at -2 shows two crime icons.
			AppendStrengthPrefix(ruleText, icon, Math.Abs(this.Strength));
		}
	}
}
