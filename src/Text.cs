/*
 * Models a choice put before a character: Decision holds an ordered list of DecisionChoice
 * objects, keeps weight calculations and context extensions aligned with that list by index, and
 * records which choice was picked. DecisionChoice bundles what a choice does (an action delegate
 * that pre-steps can wrap), its cost, text keys, moral outcomes, social status events, related
 * characters and suggested UI info. It is built from a Config, from an ICharacterAction, or by
 * copying another choice. MimicDecisionAI turns a Decision into an action-tree node with one child
 * per choice: the parent puts the actor and shared weight context into the evaluation context,
 * each child adds its own moral outcomes and extension, and the parent ranks the children by
 * weight and labels each with its percentage share. RefList carries those ordered context
 * additions, and SuggestedInfo pairs an entity with sub-panel controller types to suggest for
 * display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using SystemTimer = System.Timers.Timer;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.AI;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine
{
    /// <summary>
    /// Ordered list of string-keyed values that allows duplicate keys; when injected into a
    /// dictionary, a later pair overwrites an earlier one with the same key.
    /// </summary>
    class RefList : List<KeyValuePair<string, object>>
    {
        public RefList()
        { }

        public RefList(IEnumerable<KeyValuePair<string, object>> sequence)
        {
            // A null sequence yields an empty list rather than an error.
            if (sequence != null)
            {
                foreach (var pair in sequence)
                {
                    Add(pair.Key, pair.Value);
                }
            }
        }

        public void Add(string key, object value)
        {
            Add(new KeyValuePair<string, object>(key, value));
        }

        /// <summary>
        /// Removes only the first pair with this key, so later duplicates stay; an absent key is a
        /// no-op.
        /// </summary>
        public void Remove(string key)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Key == key)
                {
                    RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Writes the pairs in list order and overwrites keys already in the dictionary; with pairs
        /// ("A",1),("A",2) the dictionary ends with A = 2.
        /// </summary>
        public void InjectInto(Dictionary<string, object> dictionary)
        {
            foreach (var pair in this)
            {
                dictionary[pair.Key] = pair.Value;
            }
        }
    }

    partial class Decision
    {
        /// <summary>
        /// DecisionNode.ModifyContext writes this into the evaluation context under "Actor".
        /// </summary>
        public readonly Character Actor;

        readonly List<DecisionChoice> ChoiceList;
        /// <summary>
        /// Parallel to ChoiceList by index once created: null until a choice with a weight is
        /// added, then one entry per choice, with null for unweighted choices.
        /// </summary>
        IList<ICalculationNode> GetWeightList;
        readonly RefList WeightContextList;
        /// <summary>
        /// Same index alignment as GetWeightList, holding each choice's extra context or null.
        /// </summary>
        List<RefList> ExtendContextList;

        internal Decision(Character actor, IList<ICalculationNode> getWeightList = null, RefList weightContext = null)
        {
            Actor = actor;
            WeightContextList = weightContext;
            GetWeightList = getWeightList;
            ChoiceList = new List<DecisionChoice>();
        }

        internal DecisionChoice Choice { get; private set; }

        /// <summary>
        /// Is -1 until SetChoice has run, because Choice is still null and no null entry can be
        /// added to ChoiceList.
        /// </summary>
        internal int IndexOfChoice
        {
            get { return ChoiceList.IndexOf(Choice); }
        }

        internal int NumChoices
        {
            get { return ChoiceList.Count; }
        }

        internal IEnumerable<ICalculationNode> GetWeights
        {
            get { return GetWeightList; }
        }

        internal IEnumerable<RefList> ExtendContexts
        {
            get { return ExtendContextList; }
        }

        internal IEnumerable<KeyValuePair<string, object>> WeightContext
        {
            get { return WeightContextList; }
        }

        /// <summary>
        /// Wraps the chosen choice in square brackets and the others in braces, in list order, e.g.
        /// "{Flee}[Fight]{Bribe}".
        /// </summary>
        public override string ToString()
        {
            string str = "";
            foreach (var c in ChoiceList)
            {
                if (Choice == c)
                    str += "[" + c + "]";
                else
                    str += "{" + c + "}";
            }
            return str;
        }

        public IEnumerable<DecisionChoice> GetChoices()
        {
            return ChoiceList;
        }

        /// <summary>
        /// Appends the choice and extends the two parallel lists so index i of each still refers to
        /// choice i. Example: add A without weight (list stays null), then B with weight w (list
        /// created, padded to [null], then [null, w]), then C without weight (count 2 &lt; 3, so
        /// [null, w, null]). Returns this so calls can be chained.
        /// </summary>
        internal Decision AddChoice(DecisionChoice choice)
        {
            ChoiceList.Add(choice);

            // GetWeightList:

            if (choice.WeightCalculation != null)
            {
                // Make sure the length of GetWeightList is able to accomodate this chioce
                if (GetWeightList == null)
                {
                    GetWeightList = new List<ICalculationNode>();
                    // ChoiceList already contains the new choice, hence padding to Count - 1
                    // leaves room for its own entry.
                    while (GetWeightList.Count < ChoiceList.Count - 1)
                    {
                        GetWeightList.Add(null);
                    }
                }
                GetWeightList.Add(choice.WeightCalculation);
            }
            else if (GetWeightList != null && GetWeightList.Count < ChoiceList.Count)
            {
                GetWeightList.Add(null);
            }

            // ExtendContextList:

            if (choice.ExtendContext != null)
            {
                // Make sure the length of ExtendContextList is able to accomodate this chioce
                if (ExtendContextList == null)
                {
                    ExtendContextList = new List<RefList>();
                    while (ExtendContextList.Count < ChoiceList.Count - 1)
                    {
                        ExtendContextList.Add(null);
                    }
                }
                ExtendContextList.Add(choice.ExtendContext);
            }
            else if (ExtendContextList != null && ExtendContextList.Count < ChoiceList.Count)
            {
                ExtendContextList.Add(null);
            }
            return this;
        }

        /// <summary>
        /// Adds in enumeration order, which fixes each choice's index in the parallel lists.
        /// </summary>
        internal void AddChoices(IEnumerable<DecisionChoice> choiceCollection)
        {
            foreach (var choice in choiceCollection)
            {
                AddChoice(choice);
            }
        }

        /// <summary>
        /// IndexOf compares by equality, and DecisionChoice does not override it, so only the very
        /// instances added are accepted; a copy made with the copy constructor throws
        /// ArgumentException.
        /// </summary>
        public void SetChoice(DecisionChoice choice)
        {
            if (ChoiceList.IndexOf(choice) == -1)
                throw new ArgumentException("choice");

            Choice = choice;
        }

        /// <summary>
        /// Signature for a callback that edits an evaluation context dictionary in place.
        /// </summary>
        internal delegate void ModifyStringMap(Dictionary<string, object> context);

        /// <summary>
        /// Builds a new tree on every call; the nodes read the Decision's lists when evaluated, so
        /// choices added later do not appear in an already built tree.
        /// </summary>
        public ActionTreeNode MimicDecisionAI(Game game)
        {
            return new DecisionNode(game, this);
        }

        /// <summary>
        /// Root of the mimic tree: it does no selection or analysis itself (both throw
        /// NotSupportedException) and is only used to step into its children through
        /// GetNextNodesSpecific.
        /// </summary>
        class DecisionNode : ActionTreeNode, IContextModifier
        {
            Decision Decision;

            public DecisionNode(Game game, Decision decision)
                : base(game, null, null)
            {
                Decision = decision;
                // One child per choice, created in list order so the child index matches
                // ChoiceList and the parallel lists.
                for (int i = 0; i < decision.ChoiceList.Count; i++)
                {
                    AddChildNode(new DecisionChoiceNode(game, decision, i));
                }
            }

            protected override ExecutionState SelectSpecific(Dictionary<string, object> context, out ICharacterAction chosenAction)
            {
                throw new NotSupportedException();
            }

            protected override ExpectedState AnalyzeSpecific(Dictionary<string, object> context, float branchProb, IList<ICharacterAction> actionList, IList<float> actionProbList)
            {
                throw new NotSupportedException();
            }

            public void ModifyContext(Dictionary<string, object> context)
            {
                // Actor is written before the weight context, so a weight-context entry keyed
                // "Actor" replaces it.
                context["Actor"] = Decision.Actor;

                if (Decision.WeightContextList != null)
                {
                    Decision.WeightContextList.InjectInto(context);
                }
            }

            /// <summary>
            /// Each child is weighed in its own modified context, and its share is weight * 100 /
            /// total. Example: weights 1 and 3 give "25.00%" and "75.00%", and the list comes back
            /// as [second, first], sorted by descending weight.
            /// </summary>
            protected override IEnumerable<NextActionTreeNode> GetNextNodesSpecific(Dictionary<string, object> context)
            {
                var next = ChildList.Select(n =>
                {
                    var modifiedContext = (n as DecisionChoiceNode).GetModifiedContext(context);

                    return new NextActionTreeNode(
                        node: n,
                        modifiedContext: modifiedContext);
                }).ToList();

                // As in AIDom.MakeDecision, a choice without a weight weighs 1.
                var prob = next.Select(n => n.Node.Utility == null ? 1f : n.Node.Utility.GetValue(n.ModifiedContext))
                               .ToList();

                // Sum of all weights, including the default weight of 1 for each choice without a
                // calculation.
                var totalWeight = prob.Sum();

                // With zero total weight every child gets "0.00%" and the unsorted list is
                // returned, which avoids dividing by zero.
                if (totalWeight == 0.0f)
                {
                    foreach (var n in next)
                    {
                        n.Analysis = "0.00%";
                    }

                    return next;
                }

                for (int i = 0; i < next.Count; i++)
                {
                    // "n2" formats with two decimals in the current culture's number format.
                    next[i].Analysis = (prob[i] * 100 / totalWeight).ToString("n2") + "%";
                }

                // Sorts by the parallel weight list and drops the weights from the resulting
                // pairs, keeping only the nodes.
                var sorted = next.GetSortedByDescending(prob)
                                 .Select(n => n.Item1)
                                 .ToList();

                return sorted;
            }
        }

        partial class DecisionChoiceNode : SuccessNode, IContextModifier
        {
            /// <summary>
            /// Children reach their choice through the Decision and this index rather than holding
            /// the choice itself.
            /// </summary>
            Decision Decision;
            int ChoiceIndex;

            /// <summary>
            /// The choice's weight calculation is the node's utility, which DecisionNode ranks the
            /// choices by.
            /// </summary>
            public DecisionChoiceNode(Game game, Decision decision, int choiceIndex)
                : base(game, decision.ChoiceList[choiceIndex].GetTitle(), decision.ChoiceList[choiceIndex].WeightCalculation)
            {
                Decision = decision;
                ChoiceIndex = choiceIndex;
            }

            /// <summary>
            /// Sets "MoralActOutcomesFromChoice" for every choice, as an empty sequence when it has
            /// none, then injects the choice's extension, which can overwrite that key. Indexing
            /// ExtendContextList by ChoiceIndex relies on AddChoice keeping it one entry per choice
            /// once it exists.
            /// </summary>
            public void ModifyContext(Dictionary<string, object> context)
            {
                context["MoralActOutcomesFromChoice"] = Decision.ChoiceList[ChoiceIndex].MoralActOutcomes;
                var extension = Decision.ExtendContextList;
                if (extension != null && extension[ChoiceIndex] != null)
                {
                    extension[ChoiceIndex].InjectInto(context);
                }
            }
        }
    }

    /// <summary>
    /// Represents something the player can do.
    /// </summary>
    class DecisionChoice
    {
        Game Game;

        /// <summary>
        /// Cost.Free unless a Config or the specific action supplies another cost.
        /// </summary>
        public readonly Cost Cost;
        public readonly bool DoNotFilter;
        internal readonly string ActionName;
        /// <summary>
        /// When set, the title and description come from this action instead of the text keys.
        /// </summary>
        public readonly ICharacterAction SpecificAction;
        /// <summary>
        /// Delegate run by Do; may be null, and AddPreSequence replaces it with a wrapper.
        /// </summary>
        Action Sequence;
        readonly string TitleKey;
        readonly string DescriptionKey;
        /// <summary>
        /// When non-empty, it takes precedence over both the description key and the specific
        /// action in GetDescription.
        /// </summary>
        readonly string DescriptionScript;

        readonly List<SocialStatusEvent> SocialStatusEventList;
        readonly IList<MoralActOutcome> MoralActOutcomeList;
        readonly List<Character> RelatedCharacterList;

        /// <summary>
        /// Parameters for parsing the title and description text, created lazily; the copy
        /// constructor shares the same instance when it already exists.
        /// </summary>
        Dictionary<string, object> TextGenerationDictionary;

        readonly List<SuggestedInfo> SuggestedInfoList;
        public readonly ICalculationNode WeightCalculation;
        public readonly RefList ExtendContext;

        public bool IsDisabled { get; private set; }

        public IEnumerable<SocialStatusEvent> SocialStatusEvents
        {
            get
            {
                if (SocialStatusEventList != null)
                {
                    return SocialStatusEventList;
                }
                return Enumerable.Empty<SocialStatusEvent>();
            }
        }

        public IEnumerable<MoralActOutcome> MoralActOutcomes
        {
            get
            {
                if (MoralActOutcomeList != null)
                {
                    return MoralActOutcomeList;
                }
                return Enumerable.Empty<MoralActOutcome>();
            }
        }

        /// <summary>
        /// Unlike the other sequence properties this can return null, e.g. for a Config-built
        /// choice whose Config set no suggested info.
        /// </summary>
        public IEnumerable<SuggestedInfo> SuggestedInfoSequence
        {
            get { return SuggestedInfoList; }
        }

        /// <summary>
        /// A Config replaces the free cost with its own Cost field, whatever that holds. Missing
        /// text keys default from the action name: "Marry" gives "Marry.Title" and
        /// "Marry.Description".
        /// </summary>
        internal DecisionChoice(Game game, string actionName, Action sequence = null, Config config = null)
        {
            Game = game;
            ActionName = actionName;
            Sequence = sequence;

            Cost = Cost.Free;

            if (config != null)
            {
                WeightCalculation = config.WeightCalculation;
                ExtendContext = config.ExtendContext;
                RelatedCharacterList = config.RelatedCharacterList;
                TextGenerationDictionary = config.ParameterDictionary;
                SocialStatusEventList = config.SocialStatusEventList;
                MoralActOutcomeList = config.MoralActOutcomeList;
                Cost = config.Cost;
                IsDisabled = config.IsDisabled;
                DoNotFilter = config.DoNotFilter;
                SuggestedInfoList = config.SuggestedInfoList;
                TitleKey = config.TitleKey;
                DescriptionKey = config.DescriptionKey;
                DescriptionScript = config.DescriptionScript;
            }

            if (String.IsNullOrEmpty(TitleKey))
                TitleKey = ActionName + ".Title";
            if (String.IsNullOrEmpty(DescriptionKey))
                DescriptionKey = ActionName + ".Description";
        }

        /// <summary>
        /// Takes name, effect, cost and suggested info from the action. Related characters exclude
        /// null and the player character, and Except also drops duplicates. Moral acts become
        /// outcomes through MoralityDom. No weight calculation or text keys are set, since text
        /// comes from the action.
        /// </summary>
        internal DecisionChoice(Game game, ICharacterAction specificAction)
        {
            Game = game;
            SpecificAction = specificAction;

            ActionName = SpecificAction.Name;
            Sequence = SpecificAction.Do;

            SuggestedInfoList = SpecificAction.GetSuggestedInfo().ToList();

            RelatedCharacterList = specificAction.GetRelatedCharacters()
                .Except(new List<Character>() { null, Game.PlayerCharacter })
                .ToList();

            MoralActOutcomeList = Game.Domains.Get<MoralityDom>().GetOutcomes(specificAction.GetMoralActs()).ToList();

            Cost = specificAction.Cost;
        }

        /// <summary>
        /// Shares the source's lists, dictionaries and delegate by reference, not deep copies. With
        /// copyWeightCalculation false the copy has no weight, which DecisionNode counts as 1.
        /// </summary>
        internal DecisionChoice(DecisionChoice choice, bool copyWeightCalculation = true)
        {
            Game = choice.Game;
            SpecificAction = choice.SpecificAction;
            ActionName = choice.ActionName;
            Sequence = choice.Sequence;

            if (copyWeightCalculation)
            {
                WeightCalculation = choice.WeightCalculation;
            }

            ExtendContext = choice.ExtendContext;
            RelatedCharacterList = choice.RelatedCharacterList;
            TextGenerationDictionary = choice.TextGenerationDictionary;
            SocialStatusEventList = choice.SocialStatusEventList;
            MoralActOutcomeList = choice.MoralActOutcomeList;

            Cost = choice.Cost;
            IsDisabled = choice.IsDisabled;
            DoNotFilter = choice.DoNotFilter;
            SuggestedInfoList = choice.SuggestedInfoList;
            TitleKey = choice.TitleKey;
            DescriptionKey = choice.DescriptionKey;
            DescriptionScript = choice.DescriptionScript;
        }

        public override string ToString()
        {
            return GetTitle().ToString();
        }

        /// <summary>
        /// Creates the dictionary on first use so callers can add parameters before text is
        /// generated.
        /// </summary>
        internal Dictionary<string, object> GetTextGenerationDictionary()
        {
            if (TextGenerationDictionary == null)
                TextGenerationDictionary = new Dictionary<string, object>();

            return TextGenerationDictionary;
        }

        /// <summary>
        /// Returns null when there is no specific action and TitleKey is absent from Parameters;
        /// forceVisibility is passed through to the text context or the action.
        /// </summary>
        public LazyText GetTitle(bool forceVisibility = false)
        {
            if (SpecificAction == null)
            {
                if (TextGenerationDictionary == null)
                    TextGenerationDictionary = new Dictionary<string, object>();

                if (Parameters.IsKeyPresent(TitleKey, null))
                {
                    return Game.ParsingManager.AppendParsedTextByKey(TitleKey, TextGenerationDictionary,
                        new TextContext(forceVisibility), null);
                }
                else
                    return null;
            }

            return SpecificAction.GetTitle(null, forceVisibility);
        }

        /// <summary>
        /// Tries the description script first, then the description key when there is no specific
        /// action (null if the key is absent), and then the action's own description.
        /// </summary>
        public LazyText GetDescription(bool forceVisibility = false)
        {
            if (!String.IsNullOrEmpty(DescriptionScript))
            {
                if (TextGenerationDictionary == null)
                    TextGenerationDictionary = new Dictionary<string, object>();

                return Game.ParsingManager.AppendParsedText(DescriptionScript, TextGenerationDictionary,
                    new TextContext(forceVisibility), null);
            }

            if (SpecificAction == null)
            {
                if (TextGenerationDictionary == null)
                    TextGenerationDictionary = new Dictionary<string, object>();

                if (Parameters.IsKeyPresent(DescriptionKey, null))
                {
                    return Game.ParsingManager.AppendParsedTextByKey(DescriptionKey, TextGenerationDictionary,
                        new TextContext(forceVisibility), null);
                }
                else
                    return null;
            }

            return SpecificAction.GetDescription(forceVisibility);
        }

        /// <summary>
        /// Returns an empty sequence instead of null when no related characters were given.
        /// </summary>
        public IEnumerable<Character> GetRelatedCharacters()
        {
            if (RelatedCharacterList == null)
                return Enumerable.Empty<Character>();
            return RelatedCharacterList;
        }

        /// <summary>
        /// Prepends a step: adding A and then B runs B, A and then the original sequence. The
        /// original may be null, in which case only the added steps run.
        /// </summary>
        internal void AddPreSequence(Action preSequence)
        {
            var postSequence = Sequence;
            Sequence = () =>
            {
                preSequence();
                if (postSequence != null)
                    postSequence();
            };
        }

        /// <summary>
        /// Does nothing when no sequence was given.
        /// </summary>
        internal void Do()
        {
            if (Sequence != null)
                Sequence();
        }

        /// <summary>
        /// Optional settings for the name-based constructor; unset fields leave the choice's
        /// matching members null or default.
        /// </summary>
        internal class Config
        {
            public ICalculationNode WeightCalculation;

            public RefList ExtendContext;
            public Dictionary<string, object> ParameterDictionary;
            public List<SocialStatusEvent> SocialStatusEventList;
            public IList<MoralActOutcome> MoralActOutcomeList;
            public List<Character> RelatedCharacterList;
            public Cost Cost;
            public bool DoNotFilter;
            public List<SuggestedInfo> SuggestedInfoList;
            public string TitleKey;
            public bool IsDisabled;
            public string DescriptionKey;
            public string DescriptionScript;

            /// <summary>
            /// Singular and plural setters write the same list field, so the last non-null
            /// assignment wins, and a null value keeps the earlier one. The plural setters copy the
            /// sequence into a new list.
            /// </summary>
            public SocialStatusEvent SocialStatusEvent
            {
                set
                {
                    if (value != null)
                        SocialStatusEventList = new List<SocialStatusEvent>() { value };
                }
            }
            public IEnumerable<SocialStatusEvent> SocialStatusEvents
            {
                set
                {
                    if (value != null)
                        SocialStatusEventList = new List<SocialStatusEvent>(value);
                }
            }

            public MoralActOutcome MoralActOutcome
            {
                set
                {
                    if (value != null)
                        MoralActOutcomeList = new List<MoralActOutcome>() { value };
                }
            }

            public IEnumerable<MoralActOutcome> MoralActOutcomes
            {
                set
                {
                    if (value != null)
                        MoralActOutcomeList = new List<MoralActOutcome>(value);
                }
            }

            public Character RelatedCharacter
            {
                set
                {
                    if (value != null)
                        RelatedCharacterList = new List<Character>() { value };
                }
            }

            public IEnumerable<Character> RelatedCharacters
            {
                set
                {
                    if (value != null)
                        RelatedCharacterList = new List<Character>(value);
                }
            }

            public SuggestedInfo SuggestedInfo
            {
                set
                {
                    if (value != null)
                        SuggestedInfoList = new List<SuggestedInfo>() { value };
                }
            }
            public IEnumerable<SuggestedInfo> SuggestedInfos
            {
                set
                {
                    if (value != null)
                        SuggestedInfoList = new List<SuggestedInfo>(value);
                }
            }
        }
    }

    /// <summary>
    /// Represents a unit of information that could be globally *suggested* to a different EntitySubPanel.
    /// </summary>
    class SuggestedInfo
    {
        /// <summary>
        /// Required; the constructor rejects a null entity with ArgumentNullException.
        /// </summary>
        public readonly Entity Entity;
        /// <summary>
        /// Controller types suggested for the entity, in the order given; calling with no types
        /// stores an empty array.
        /// </summary>
        readonly Type[] InfoList;

        public SuggestedInfo(Entity entity, params Type[] infoSequence)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            Entity = entity;
            InfoList = infoSequence;
        }

        public IEnumerable<Type> InfoSequence
        {
            get { return InfoList; }
        }
    }

    /// <summary>
    /// Shorthand for suggesting a single controller type, checked at compile time to derive from
    /// EntitySubPanelSubController.
    /// </summary>
    class SuggestedInfo<T> : SuggestedInfo
        where T : EntitySubPanelSubController
    {
        public SuggestedInfo(Entity entity)
            : base(entity, new Type[] { typeof(T) })
        { }
    }

    /// <summary>
    /// Shorthand for suggesting two controller types in the order T, then U.
    /// </summary>
    class SuggestedInfo<T, U> : SuggestedInfo
        where T : EntitySubPanelSubController
        where U : EntitySubPanelSubController
    {
        public SuggestedInfo(Entity entity)
            : base(entity, new Type[] { typeof(T), typeof(U) })
        { }
    }
}
