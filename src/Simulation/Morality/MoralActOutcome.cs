/*
 * Wraps a moral act with the result of judging it: a strength of its own, extra rules beyond the
 * act's core rules, an optional event update for text, and, for favours and crimes, the social
 * debt it created. The constructor stores these, runs Initialize to attach the game, compute
 * OpinionRatio and point every rule back at this outcome, and only then creates the debt, handing
 * it to an heir or removing it when either party is dead. As an opinion source it reports Honour
 * opinions whose intensity scales from Strength. Text output combines a description keyed by the
 * act's name with the additional rules or the rules flagged for analysis.
 */
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Inheritance;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality
{
    internal class MoralActOutcome : IPersistable, IInitializable, IOpinionSource, ITextAppendable
    {
        /// <summary>
        /// Converts outcome strength to opinion intensity, e.g. strength -5 gives -0.3.
        /// </summary>
        public const float MoralActStrengthToOpinionMultiplier = .06f;

        private static readonly ILog Log = LogManager.GetLogger(typeof(MoralActOutcome));

        /// <summary>
        /// The wrapped act; most read-only properties here pass straight through to it.
        /// </summary>
        [PersistableField]
        private MoralAct MoralAct;
        private Game Game;
        /// <summary>
        /// Rules that belong to this outcome but not to the act; may be null, and every method
        /// checks for that.
        /// </summary>
        private List<MoralRule> AdditionalRuleList;
        private Dictionary<string, object> _TextGenerationDictionary;

        OpinionCategory IOpinionSource.Category
        {
            get
            {
                return OpinionCategory.Honour;
            }
        }
        /// <summary>
        /// Uses the outcome's own Strength, passed to the constructor, not the act's computed
        /// strength.
        /// </summary>
        float IOpinionSource.InitialIntensity
        {
            get
            {
                return Strength * MoralActStrengthToOpinionMultiplier;
            }
        }
        IList<ModifierImpact> IOpinionSource.ModifierImpactList
        {
            get
            {
                return ExtraCollections.EmptyList<ModifierImpact>();
            }
        }

        [PersistableProperty]
        public EventUpdate Update { get; private set; }
        [PersistableProperty]
        public SocialDebt ResultingDebt { get; private set; }
        [PersistableProperty]
        public int Strength { get; private set; }
        /// <summary>
        /// Share of the rule weight that agrees with the act's direction, net of the weight against
        /// it; set by CalculateSetOpinionRatio.
        /// </summary>
        internal float OpinionRatio { get; private set; }

        /// <summary>
        /// Writes through to the act, so renaming changes the description key used by both
        /// GetDescription methods.
        /// </summary>
        public string Name
        {
            get
            {
                return MoralAct.Name;
            }
            set
            {
                MoralAct.Name = value;
            }
        }
        public WorldTime CreatedTime
        {
            get
            {
                return MoralAct.CreatedTime;
            }
        }
        public Character Actor
        {
            get
            {
                return MoralAct.Actor;
            }
        }
        public Character TargetCharacter
        {
            get
            {
                return MoralAct.TargetCharacter;
            }
        }
        public MoralAct MoralActAccess
        {
            get
            {
                return MoralAct;
            }
        }
        public MoralActType ActType
        {
            get
            {
                return MoralAct.ActType;
            }
        }
        public IEnumerable<Character> Conspirators
        {
            get
            {
                return MoralAct.Conspirators;
            }
        }
        /// <summary>
        /// A favour or crime only counts as created when the constructor produced a debt.
        /// </summary>
        public bool CreatedFavour
        {
            get
            {
                return ActType == MoralActType.Favour && ResultingDebt != null;
            }
        }
        public bool CreatedCrime
        {
            get
            {
                return ActType == MoralActType.Crime && ResultingDebt != null;
            }
        }
        /// <summary>
        /// Built once and cached: starts from a copy of the update's parameters, then sets Actor
        /// and TargetCharacter, replacing any entries with those keys.
        /// </summary>
        internal Dictionary<string, object> TextGenerationDictionary
        {
            get
            {
                if (_TextGenerationDictionary == null)
                {
                    _TextGenerationDictionary = Update == null ? new Dictionary<string, object>() : new Dictionary<string, object>(Update.GetParameterDictionary());
                    _TextGenerationDictionary["Actor"] = Actor;
                    _TextGenerationDictionary["TargetCharacter"] = TargetCharacter;
                }

                return _TextGenerationDictionary;
            }
        }

        [PersistableProperty]
        private IEnumerable<MoralRule> AdditionalRulePersistence
        {
            get
            {
                return AdditionalRuleList;
            }
            set
            {
                AdditionalRuleList = new List<MoralRule>(value);
            }
        }

        /// <summary>
        /// Initialize must run before the debt is built, since it assigns Game, which SocialDebt
        /// and the inheritance lookup use.
        /// </summary>
        internal MoralActOutcome(Game game, MoralAct moralAct, int strength, List<MoralRule> additionalRuleList, bool createDebt, EventUpdate update)
        {
            MoralAct = moralAct;
            Strength = strength;
            AdditionalRuleList = additionalRuleList;
            Update = update;

            ((IInitializable)this).Initialize(game);

            // A debt needs a nonzero strength, the caller's consent and a Favour or Crime act.
            if (Strength != 0 & createDebt)
            {
                if (MoralAct.ActType == MoralActType.Favour || MoralAct.ActType == MoralActType.Crime)
                {
                    ResultingDebt = new SocialDebt(Game, this);

                    // A dead target's side passes to an heir chosen with the actor excluded, so
                    // the actor cannot inherit a debt with themself; with no heir the debt is
                    // removed.
                    if (!ResultingDebt.TargetCharacter.IsAlive())
                    {
                        Character inheritor = Game.Domains.Get<InheritanceDom>().IdentifyHeir(ResultingDebt.TargetCharacter, (new List<Character> { ResultingDebt.Actor }));
                        if (inheritor != null)
                            ResultingDebt.Transfer(ResultingDebt.TargetCharacter, inheritor, 0);
                        else
                            ResultingDebt.Remove();
                    }

                    // Same handling for a dead actor, excluding the target; the last Transfer
                    // argument is 1 here and 0 for the target side.
                    if (!ResultingDebt.Actor.IsAlive())
                    {
                        Character inheritor = Game.Domains.Get<InheritanceDom>().IdentifyHeir(ResultingDebt.Actor, (new List<Character> { ResultingDebt.TargetCharacter }));
                        if (inheritor != null)
                            ResultingDebt.Transfer(ResultingDebt.Actor, inheritor, 1);
                        else
                            ResultingDebt.Remove();
                    }
                }
            }
        }

        public override string ToString()
        {
            return "{" + MoralAct?.ToString()
                + "}" + (AdditionalRuleList == null ? 0 : AdditionalRuleList.Count) + " additionals, , " + Strength + " strength, debt: " + (ResultingDebt != null);
        }
        /// <summary>
        /// Sets the back-reference on every core and additional rule, so those rules can reach this
        /// outcome; OpinionRatio is computed here too.
        /// </summary>
        void IInitializable.Initialize(Game game)
        {
            Game = game;
            CalculateSetOpinionRatio();

            IList<MoralRule> coreRules = MoralAct.RuleList;
            for (int i = 0; i < coreRules.Count; i++)
                coreRules[i].MoralActOutcome = this;

            if (AdditionalRuleList != null)
            {
                for (int i = 0; i < AdditionalRuleList.Count; i++)
                    AdditionalRuleList[i].MoralActOutcome = this;
            }
        }
        LazyText IOpinionSource.GetDescription(bool forceVisibility)
        {
            // Looks up text under the act's name plus ".Description", dated at the act's creation
            // time.
            return Game.ParsingManager.AppendParsedTextByKey(Name + ".Description", TextGenerationDictionary, new TextContext(forceVisibility, MoralAct.CreatedTime));
        }
        void ITextAppendable.AppendTo(LazyText text, TextContext context)
        {
            // Appends nothing when there are no additional rules; otherwise a comma, then the
            // rules joined with commas and a final "and".
            if (AdditionalRuleList != null && AdditionalRuleList.Count > 0)
            {
                text.Append(", ");
                text.AppendCoordinateStructure(AdditionalRuleList, r => r.AppendOutcomeText(text, context), "and", ",");
            }
        }

        /// <summary>
        /// Fills a supplied list, or a pooled one sized to the combined count, with core rules
        /// first and additional rules after.
        /// </summary>
        public IList<MoralRule> AppendMoralRules(IList<MoralRule> ruleList = null)
        {
            if (ruleList == null)
                ruleList = PooledList<MoralRule>.Get(MoralAct.RuleList.Count + (AdditionalRuleList == null ? 0 : AdditionalRuleList.Count));

            ruleList.AddFromList(MoralAct.RuleList);
            if (AdditionalRuleList != null)
                ruleList.AddFromList(AdditionalRuleList);

            return ruleList;
        }
        public void AddConspirator(Character character)
        {
            MoralAct.AddConspirator(character);
        }
        public bool IsConspirator(Character character)
        {
            return MoralAct.IsConspirator(character);
        }
        public bool IsActorOrConspirator(Character character)
        {
            return MoralAct.IsActorOrConspirator(character);
        }
        public LazyText GetDescription(LazyText text = null)
        {
            // Visibility is not forced here; an existing text may be passed to append to.
            return Game.ParsingManager.AppendParsedTextByKey(Name + ".Description", TextGenerationDictionary, new TextContext(false, MoralAct.CreatedTime), text);
        }
        /// <summary>
        /// The description, then each rule flagged IsShownInOutcomeAnalysis on its own indented
        /// line, core rules before additional ones.
        /// </summary>
        public LazyText GetAnalysis()
        {
            LazyText text = GetDescription();

            IList<MoralRule> coreRules = MoralAct.RuleList;
            for (int i = 0; i < coreRules.Count; i++)
            {
                if (coreRules[i].IsShownInOutcomeAnalysis)
                    text.Append(Environment.NewLine + "    ", coreRules[i]);
            }

            if (AdditionalRuleList != null)
            {
                for (int i = 0; i < AdditionalRuleList.Count; i++)
                {
                    if (AdditionalRuleList[i].IsShownInOutcomeAnalysis)
                        text.Append(Environment.NewLine + "    ", AdditionalRuleList[i]);
                }
            }

            return text;
        }

        /// <summary>
        /// The icon for the act type repeated by the magnitude of Strength, e.g. a Crime of
        /// strength -3 yields the crime icon three times; unlisted types get one balance icon
        /// whatever the strength.
        /// </summary>
        public string GetStrengthPrefixScript()
        {
            string iconKey;
            switch (ActType)
            {
                case MoralActType.ThouShaltNot:
                    iconKey = "{thouShaltNotIcon}";
                    break;
                case MoralActType.ThouShalt:
                    iconKey = "{thouShaltIcon}";
                    break;
                case MoralActType.Crime:
                    iconKey = "{crimeIcon}";
                    break;
                case MoralActType.Favour:
                    iconKey = "{favourIcon}";
                    break;
                default:
                    return "{balanceIcon}";
            }

            return iconKey.Repeat(Math.Abs(Strength));
        }

        /// <summary>
        /// Only additional rules are post-processed; the act's core rules are not touched here.
        /// </summary>
        internal void PostProcess()
        {
            if (AdditionalRuleList != null)
            {
                foreach (MoralRule rule in AdditionalRuleList)
                    rule.PostProcess();
            }
        }
        
        /// <summary>
        /// For ThouShalt and Favour acts positive rule strengths count as supporting and the rest
        /// as opposing; for any other type negative strengths support. Both totals are taken as
        /// magnitudes before the ratio.
        /// </summary>
        private void CalculateSetOpinionRatio()
        {
            int positives = 0;
            int negatives = 0;

            if (MoralAct.ActType == MoralActType.ThouShalt || MoralAct.ActType == MoralActType.Favour)
            {
                IList<MoralRule> coreRules = MoralAct.RuleList;
                for (int i = 0; i < coreRules.Count; i++)
                {
                    MoralRule rule = coreRules[i];
                    if (rule.Strength > 0)
                        positives += rule.Strength;
                    else
                        negatives += rule.Strength;
                }

                if (AdditionalRuleList != null)
                {
                    for (int i = 0; i < AdditionalRuleList.Count; i++)
                    {
                        if (AdditionalRuleList[i].Strength > 0)
                            positives += AdditionalRuleList[i].Strength;
                        else
                            negatives += AdditionalRuleList[i].Strength;
                    }
                }
            }
            else
            {
                IList<MoralRule> coreRules = MoralAct.RuleList;
                for (int i = 0; i < coreRules.Count; i++)
                {
                    MoralRule rule = coreRules[i];
                    if (rule.Strength < 0)
                        positives += rule.Strength;
                    else
                        negatives += rule.Strength;
                }

                if (AdditionalRuleList != null)
                {
                    for (int i = 0; i < AdditionalRuleList.Count; i++)
                    {
                        if (AdditionalRuleList[i].Strength < 0)
                            positives += AdditionalRuleList[i].Strength;
                        else
                            negatives += AdditionalRuleList[i].Strength;
                    }
                }
            }

            positives = Math.Abs(positives);
            negatives = Math.Abs(negatives);

            // Zero when opposition matches or outweighs support, which also covers no rules at all
            // and avoids dividing by zero. Example: supporting 6 and opposing 2 give (6 - 2) / 6 ≈
            // 0.67.
            if (negatives >= positives)
                OpinionRatio = 0;
            else
                OpinionRatio = (float)(positives - negatives) / positives;
        }
    }
}
