/*
 * Wraps one event update as a pooled, display-ready node in a tree of visible updates. It exposes
 * the update's text, importance, location, related characters and their views, emotional impacts,
 * moral outcomes and status events. Get fills a pooled instance, the graph links nodes through
 * AddChild, and OnRelease blanks the node for reuse, disposing the children and emotional impacts
 * it owns. The list properties are built on first read and reused, and AddChild clears the
 * emotional-impact and outcome lists so they are rebuilt. ExceptUpdate marks an event subtree that
 * the outcome and status-event walks skip, and it is also handed to the emotion queries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Telmetra.StarDynasties.Engine.Evaluator.Importance;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Emotion;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Views;

namespace Telmetra.StarDynasties.Engine.Evaluator
{
    public class VisibleUpdate : DisposablePooledObject
    {
        /// <summary>
        /// Set by Get and cleared on release; views, debug mode, domains and parameters text all go
        /// through it, so a released node cannot serve those properties.
        /// </summary>
        private Game Game;
        /// <summary>
        /// Built by RelatedCharacterList; entries are only appended, never removed, until OnRelease
        /// clears the list.
        /// </summary>
        private readonly XList<Character> _RelatedCharacterList = new XList<Character>();
        /// <summary>
        /// Filled from RelatedCharacterList only while it has fewer entries than there are related
        /// characters.
        /// </summary>
        private readonly XList<CharacterView> _RelatedCharacterViewList = new XList<CharacterView>();
        /// <summary>
        /// Owned by this node: OnRelease disposes every child, so a whole subtree goes back to the
        /// pool with its root.
        /// </summary>
        private readonly XList<VisibleUpdate> _ChildList = new XList<VisibleUpdate>();
        /// <summary>
        /// Pooled impact objects, disposed both on release and whenever AddChild invalidates them.
        /// </summary>
        private readonly XList<CharacterEmotionalImpact> _RelatedCharacterEmotionalImpactList = new XList<CharacterEmotionalImpact>();
        /// <summary>
        /// Filled by GetOutcomesOfTree when empty; it holds view references only, so release just
        /// clears it.
        /// </summary>
        private readonly XList<MoralActOutcomeView> _MoralActOutcomeViewList = new XList<MoralActOutcomeView>();
        private readonly XList<SocialStatusEventView> _StatusEventViewList = new XList<SocialStatusEventView>();
        /// <summary>
        /// The event update whose subtree the outcome and status-event walks skip; null skips
        /// nothing.
        /// </summary>
        private EventUpdate ExceptUpdate;
        /// <summary>
        /// Keeps Location from logging its missing-location warning more than once per pooled use;
        /// Get resets it.
        /// </summary>
        private bool GeneratedLocationWarn;

        /// <summary>
        /// Takes a pooled instance or builds a new one, then overwrites every per-use field. Parent
        /// is not set here: it is null on a fresh or released node, and AddChild assigns it.
        /// </summary>
        internal static VisibleUpdate Get(Game game, VisibleUpdateGraph graph, EventUpdate update, EventUpdate exceptUpdate = null)
        {
            var result = Get<VisibleUpdate>(() => new VisibleUpdate());
            result.Game = game;
            result.Graph = graph;
            result.Update = update;
            result.ExceptUpdate = exceptUpdate;
            result.GeneratedLocationWarn = false;
            return result;
        }

        /// <summary>
        /// Nearly every property dereferences this, so it must be set before use; it is null after
        /// release, which ToString handles.
        /// </summary>
        internal EventUpdate Update { get; private set; }

        internal VisibleUpdate Parent { get; private set; }

        public VisibleUpdateGraph Graph { get; private set; }

        public string Name
        {
            get
            {
                return Update.UpdateName;
            }
        }

        internal StoryAbstraction Abstraction { get { return Update.Abstraction; } }

        public bool HasContext
        {
            get
            {
                // && binds tighter than ||, so the graph check is only the last alternative. For
                // example, a childless root in a graph with two roots has context, while the only
                // root of a graph with no children does not.
                return Parent != null || ChildList.Count > 0 || Graph != null && Graph.UpdateTreeList.Count > 1;
            }
        }

        public UpdateCategory Category
        {
            get
            {
                return Update.Category;
            }
        }

        public string ImageRef
        {
            get
            {
                return Update.GetImageRef();
            }
        }

        public string AudioRef
        {
            get
            {
                return Update.GetAudioRef();
            }
        }

        /// <summary>
        /// Merges the minimum-importance characters first, then the info characters, skipping any
        /// already present. A character in both lists therefore appears once, at its first
        /// position. The merge reruns on every read, but since nothing is removed, later reads only
        /// append characters new to the update.
        /// </summary>
        internal IList<Character> RelatedCharacterList
        {
            get
            {
                for (int i = 0; i < Update.RelatedCharacterByMinImportanceList.Count; i++)
                {
                    if (!_RelatedCharacterList.Contains(Update.RelatedCharacterByMinImportanceList[i].Character))
                    {
                        _RelatedCharacterList.Add(Update.RelatedCharacterByMinImportanceList[i].Character);
                    }
                }

                for (int i = 0; i < Update.InfoCharacterList.Count; i++)
                {
                    if (!_RelatedCharacterList.Contains(Update.InfoCharacterList[i]))
                    {
                        _RelatedCharacterList.Add(Update.InfoCharacterList[i]);
                    }
                }

                return _RelatedCharacterList;
            }
        }

        public IList<CharacterView> RelatedCharacterViewList
        {
            get
            {
                var characters = RelatedCharacterList;

                // The count comparison avoids re-requesting views once every character has one.
                // The Contains check stops a view already added on an earlier pass from being
                // added twice.
                if (_RelatedCharacterViewList.Count < characters.Count)
                {
                    for (var i = 0; i < characters.Count; i++)
                    {
                        CharacterView view = Game.ViewManager.GetView<CharacterView>(characters[i]);
                        if (!_RelatedCharacterViewList.Contains(view))
                        {
                            _RelatedCharacterViewList.Add(view);
                        }
                    }
                }

                return _RelatedCharacterViewList;
            }
        }

        public IList<VisibleUpdate> ChildList
        {
            get
            {
                // Children enter this list only through AddChild, which also sets their Parent.
                return _ChildList.AsReadOnlyReuse();
            }
        }

        public int Importance
        {
            get
            {
                // A null builder asks only for the number; ImportanceCalc passes a builder to
                // collect the breakdown as well.
                return Update.GetImportance(null);
            }
        }

        public bool IsRelatedToPC
        {
            get
            {
                return Update.IsRelatedToPC();
            }
        }

        public string ImportanceCalc
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                // This is the same call as Importance, but the builder gathers whatever the update
                // writes while computing the value.
                Update.GetImportance(builder);
                return builder.ToString();
            }
        }

        public string DebugContext
        {
            get
            {
                var builder = new StringBuilder();
                builder.AppendLine("Name: " + Update.UpdateName);
                builder.AppendLine();
                builder.AppendLine("DescOverrideKeys: " + Update.DescOverrideKeys);
                builder.AppendLine();
                builder.AppendLine("Parameters: ");
                foreach (KeyValuePair<string, object> pair in Update.GetParameterDictionary())
                {
                    // Null parameter values print as an empty string instead of throwing on
                    // ToString.
                    builder.AppendLine("  - " + pair.Key + ": " + (pair.Value == null ? "" : pair.Value.ToString()));
                }

                return builder.ToString();
            }
        }

        public LazyText Summary
        {
            get
            {
                // In debug mode the numeric importance is appended in parentheses after the
                // summary text; otherwise the summary is returned as is.
                if (Game.Debug.IsDebugMode)
                {
                    var summary = Update.GetSummary();
                    summary.Append(" (" + Update.GetImportance(null) + ")");
                    return summary;
                }
                else
                {
                    return Update.GetSummary();
                }
            }
        }

        public LazyText Title
        {
            get
            {
                // Mirrors Summary: debug mode appends the numeric importance in parentheses.
                if (Game.Debug.IsDebugMode)
                {
                    LazyText title = Update.GetTitle();
                    title.Append(" (" + Update.GetImportance(null) + ")");
                    return title;
                }
                else
                {
                    return Update.GetTitle();
                }
            }
        }

        /// <summary>
        /// The text is built in three parts: a dash list of leaky child summaries, the update's own
        /// description, and an optional help block of links. The help block is wrapped in helptext
        /// tags.
        /// </summary>
        public LazyText Description
        {
            get
            {
                LazyText summaryOfChildren = LazyText.Get();

                // This inserts a nested mini-list of summaries for this update before the detail
                summaryOfChildren.Append(GetSummariesOfChildren());


                // Append detail
                summaryOfChildren.Append(Update.GetDescription());

                // Captured before any help text is appended, so it records whether the body had
                // content. This decides whether a blank line separates the body from the help
                // block.
                var noResult = summaryOfChildren.IsEmpty;

                string helpTopics = Update.GetHelpTopics();
                if (!string.IsNullOrEmpty(helpTopics))
                {
                    // Help topics arrive as one semicolon-separated string. For example, "A;B"
                    // yields links A and B, with their titles read from the keys Link.A.Title and
                    // Link.B.Title.
                    string[] help = helpTopics.Split(';');
                    if (help.Length == 1)
                    {
                        summaryOfChildren.Append("<helptext>");
                        if (!noResult)
                        {
                            summaryOfChildren.Append(Environment.NewLine + Environment.NewLine);
                        }
                        // A single topic uses the singular "See Topic" wording and needs no
                        // separators.
                        summaryOfChildren.Append("See Topic: <link=\"", help[0], "\">", Parameters.GetString("Link." + help[0] + ".Title"), "</link></helptext>");

                    }
                    else
                    {
                        summaryOfChildren.Append("<helptext>");
                        if (!noResult)
                        {
                            summaryOfChildren.Append(Environment.NewLine + Environment.NewLine);
                        }
                        summaryOfChildren.Append("See Topics: ");
                        for (int i = 0; i < help.Length; i++)
                        {
                            summaryOfChildren.Append("<link=\"", help[i], "\">", Parameters.GetString("Link." + help[i] + ".Title"), "</link>");
                            // Commas go between links only, so the last link has no trailing
                            // separator.
                            if (i < help.Length - 1)
                            {
                                summaryOfChildren.Append(", ");
                            }
                        }
                        summaryOfChildren.Append("</helptext>");
                    }



                }

                return summaryOfChildren;
            }
        }

        /// <summary>
        /// When the update has no location, this falls back to the location of the first
        /// minimum-importance character. If there is none, it uses the player house's home system,
        /// and with no player house it returns null.
        /// </summary>
        public StarSystemView Location
        {
            get
            {
                if (Update.Location == null)
                {
                    if (!GeneratedLocationWarn)
                    {
                        Log.Warn("Update with name " + Update.UpdateName + " has no location, using a (bad) substitute");
                        GeneratedLocationWarn = true;
                    }

                    // The null check guards the fallback, even though RelatedCharacterList reads
                    // this list without one.
                    if (Update.RelatedCharacterByMinImportanceList != null && Update.RelatedCharacterByMinImportanceList.Count > 0)
                    {
                        return Game.ViewManager.GetView<StarSystemView>(Update.RelatedCharacterByMinImportanceList[0].Character.Location);
                    }

                    if (Game.PlayerHouse != null)
                    {
                        return Game.ViewManager.GetView<StarSystemView>(Game.PlayerHouse.HomeSystem);
                    }
                    else
                    {
                        return null;
                    }
                }

                return Game.ViewManager.GetView<StarSystemView>(Update.Location);
            }
        }

        public WorldTime TimeOccurred
        {
            get
            {
                return Update.TimeOccurred;
            }
        }

        /// <summary>
        /// Each impact pairs a character's view with two values from the emotion domain: the summed
        /// visible emotion intensity and the initial visible emotions. Both are computed for this
        /// update with ExceptUpdate excluded. AddChild empties the list, so the next read rebuilds
        /// it for the enlarged tree.
        /// </summary>
        public IList<CharacterEmotionalImpact> RelatedCharacterEmotionalImpactList
        {
            get
            {
                var characters = RelatedCharacterList;

                if (characters.Count > _RelatedCharacterEmotionalImpactList.Count)
                {
                    for (int i = 0; i < characters.Count; i++)
                    {
                        _RelatedCharacterEmotionalImpactList.Add(CharacterEmotionalImpact.Get(Game.ViewManager.GetView<CharacterView>(characters[i]), Game.Domains.Get<EmotionDom>().ViewManager.SumVisibleEmotionIntensity(characters[i], Update, ExceptUpdate), Game.Domains.Get<EmotionDom>().ViewManager.GetInitialVisibleEmotions(Update, characters[i], ExceptUpdate)));
                    }
                }

                return _RelatedCharacterEmotionalImpactList;
            }
        }

        /// <summary>
        /// The walk runs whenever the list is empty, so a tree with no outcomes is walked again on
        /// every read. The walk starts from Update and follows event-update children, not visible
        /// children.
        /// </summary>
        public IList<MoralActOutcomeView> MoralActOutcomeList
        {
            get
            {
                if (_MoralActOutcomeViewList.Count == 0)
                {
                    GetOutcomesOfTree(Update, ExceptUpdate);
                }

                return _MoralActOutcomeViewList;

            }
        }

        public IList<SocialStatusEventView> StatusEventList
        {
            get
            {
                // Unlike the outcome list, AddChild does not clear this list, so it keeps whatever
                // the first walk collected.
                if (_StatusEventViewList.Count == 0)
                {
                    GetStatusEventsOfTree(Update, ExceptUpdate);
                }

                return _StatusEventViewList;
            }
        }

        public bool HasShownExplanation
        {
            get
            {
                // Decision and NotYetDetermined reasons have no explanation text in
                // AppendShownExplanation.
                return Update.ShownReason != UpdateShownReason.NotYetDetermined && Update.ShownReason != UpdateShownReason.Decision;
            }
        }

        /// <summary>
        /// Resets the node for the pool. Children and emotional impacts are owned, so they are
        /// disposed. The character, view, outcome and status lists only hold references, so they
        /// are just cleared.
        /// </summary>
        protected override void OnRelease()
        {
            Game = null;
            _RelatedCharacterList.Clear();
            _RelatedCharacterViewList.Clear();
            _ChildList.DisposeContentsAndClear();
            _RelatedCharacterEmotionalImpactList.DisposeContentsAndClear();
            _MoralActOutcomeViewList.Clear();
            _StatusEventViewList.Clear();
            ExceptUpdate = null;

            Update = null;
            Parent = null;
            Graph = null;
        }

        /// <summary>
        /// Links the child both ways and invalidates the emotional-impact and outcome lists, which
        /// depend on the tree's contents. The character, view and status-event lists are kept.
        /// </summary>
        internal void AddChild(VisibleUpdate childUpdate)
        {
            childUpdate.Parent = this;
            _ChildList.Add(childUpdate);
            _RelatedCharacterEmotionalImpactList.DisposeContentsAndClear();
            _MoralActOutcomeViewList.Clear();
        }

        public override string ToString()
        {
            // A pooled or released node has no update, so this avoids a null dereference.
            if (Update == null)
            {
                return "Uninitialized";
            }

            return Update.ToString();
        }

        /// <summary>
        /// Appends why the update was shown. Debug mode always writes the algorithm name and the
        /// per-character breakdown, whatever the shown reason. Otherwise a line is written only for
        /// the Context, Player and Importance reasons. The overall modifier adds a line only at
        /// exactly 1 or -1, but any value shifts the per-character checks.
        /// </summary>
        public void AppendShownExplanation(LazyText text)
        {
            var galaxyCore = Game.Galaxy.Get<Simulation.Core.Components.GalaxyCore>();
            int overallImportanceModifier = galaxyCore.OverallImportanceModifier;
            if (Game.Debug.IsDebugMode)
            {
                text.Append(Update.ImportanceAlgorithm.ToString(), Environment.NewLine);
                if (overallImportanceModifier == 1)
                {
                    text.Append(Parameters.GetString("UpdateShownReason.Importance.OverallMore"));
                }
                else if (overallImportanceModifier == -1)
                {
                    text.Append(Parameters.GetString("UpdateShownReason.Importance.OverallLess"));
                }
                for (int i = 0; i < Update.RelatedCharacterByMinImportanceList.Count; i++)
                {
                    Character character = Update.RelatedCharacterByMinImportanceList[i].Character;
                    ImportanceLevel importanceLevel = Game.Events.ImportanceCalculator.Calculate(character);
                    text.Append(Parameters.GetString("UpdateShownReason.Importance.CharHeader"));
                    Game.Events.ImportanceCalculator.AppendExplanation(text, character, true);
                    // Shifts the character's minimum importance by the overall modifier and clamps
                    // it between Highest and Lowest. A minimum already at Lowest plus a modifier
                    // of 1 therefore stays at Lowest.
                    int mod = Math.Max((int)MinimumImportance.Highest, Math.Min((int)MinimumImportance.Lowest, (int) Update.RelatedCharacterByMinImportanceList[i].MinimumImportance + overallImportanceModifier));
                    string impText = ImportanceCalculator.MapToText((MinimumImportance) mod);
                    // The character passes when the clamped minimum plus its importance level
                    // reaches EventUpdate.MajorAtImportance.
                    string result = (mod + (int) importanceLevel) >= EventUpdate.MajorAtImportance ? "<pv>SUCCESS</pv>" : "<nv>FAIL</nv>";
                    text.Append(Game.GetText("UpdateShownReason.Importance.MinimumLine", (object)impText, result));
                }
                // One info character is named by the singular text; two or more are passed
                // together to the plural text.
                if (Update.InfoCharacterList.Count == 1)
                {
                    text.Append(Game.GetText("UpdateShownReason.InfoChar.Single", Update.InfoCharacterList[0]));
                }
                else if (Update.InfoCharacterList.Count > 1)
                {
                    text.Append(Game.GetText("UpdateShownReason.InfoChar.Multiple", Update.InfoCharacterList));
                }
            }
            else
            {
                // Outside debug mode, the explanation depends on why the update was shown.
                if (Update.ShownReason == UpdateShownReason.Context)
                {
                    text.Append(Parameters.GetString("UpdateShownReason.Context"));
                }
                else if (Update.ShownReason == UpdateShownReason.Player)
                {
                    // The direct wording is used when the update itself relates to the player
                    // character, the indirect wording otherwise.
                    if (Update.IsRelatedToPC())
                    {
                        text.Append(Parameters.GetString("UpdateShownReason.Player.Direct"));
                    }
                    else
                    {
                        text.Append(Parameters.GetString("UpdateShownReason.Player.Indirect"));
                    }
                }
                else if (Update.ShownReason == UpdateShownReason.Importance)
                {
                    // Every algorithm other than Minimum and Maximum gets the MinTwo introduction.
                    if (Update.ImportanceAlgorithm == UpdateImportanceAlgo.Minimum)
                    {
                        text.Append(Parameters.GetString("UpdateShownReason.Importance.MinIntro"));
                    }
                    else if (Update.ImportanceAlgorithm == UpdateImportanceAlgo.Maximum)
                    {
                        text.Append(Parameters.GetString("UpdateShownReason.Importance.MaxIntro"));
                    }
                    else
                    {
                        text.Append(Parameters.GetString("UpdateShownReason.Importance.MinTwoIntro"));
                    }
                    if(overallImportanceModifier == 1)
                    {
                        text.Append(Parameters.GetString("UpdateShownReason.Importance.OverallMore"));
                    }
                    else if(overallImportanceModifier == -1)
                    {
                        text.Append(Parameters.GetString("UpdateShownReason.Importance.OverallLess"));
                    }
                    for (int i = 0; i < Update.RelatedCharacterByMinImportanceList.Count; i++)
                    {
                        Character character = Update.RelatedCharacterByMinImportanceList[i].Character;
                        ImportanceLevel importanceLevel = Game.Events.ImportanceCalculator.Calculate(character);
                        text.Append(Parameters.GetString("UpdateShownReason.Importance.CharHeader"));
                        Game.Events.ImportanceCalculator.AppendExplanation(text, character, true);
                        // Same clamp and pass check as the debug branch, so both paths report the
                        // same SUCCESS or FAIL.
                        int mod = Math.Max((int)MinimumImportance.Highest, Math.Min((int)MinimumImportance.Lowest, (int) Update.RelatedCharacterByMinImportanceList[i].MinimumImportance + overallImportanceModifier));
                        string impText = ImportanceCalculator.MapToText((MinimumImportance) mod);
                        string result = (mod + (int) importanceLevel) >= EventUpdate.MajorAtImportance ? "<pv>SUCCESS</pv>" : "<nv>FAIL</nv>";
                        text.Append(Game.GetText("UpdateShownReason.Importance.MinimumLine", (object)impText, result));
                    }
                    if (Update.InfoCharacterList.Count == 1)
                    {
                        text.Append(Game.GetText("UpdateShownReason.InfoChar.Single", Update.InfoCharacterList[0]));
                    }
                    else if (Update.InfoCharacterList.Count > 1)
                    {
                        text.Append(Game.GetText("UpdateShownReason.InfoChar.Multiple", Update.InfoCharacterList));
                    }
                }
            }
        }

        public bool HasParameter(string paramName)
        {
            return Update.HasParameter(paramName);
        }

        /// <summary>
        /// Only children with LeakyIndependent or LeakyDependent abstraction are listed, one dash
        /// line each; other children add nothing. forceVisibility is passed to each child's
        /// GetSummary, and Description uses the default false.
        /// </summary>
        private LazyText GetSummariesOfChildren(bool forceVisibility = false)
        {
            LazyText sb = LazyText.Get();

            bool hasContentBranches = false;
            for (int i = 0; i < _ChildList.Count; i++)
            {
                if (_ChildList[i].Abstraction == StoryAbstraction.LeakyIndependent || _ChildList[i].Abstraction == StoryAbstraction.LeakyDependent)
                {
                    hasContentBranches = true;

                    // The low threshold sits one below the major threshold. For example, if
                    // MajorAtImportance were 5, importance 3 would be marked low and 4 would not.
                    bool isLow = _ChildList[i].Update.GetImportance(null) < EventUpdate.MajorAtImportance - 1;
                    if (isLow)
                    {
                        sb.Append("<low>");
                    }

                    sb.Append("- ");
                    sb.Append(_ChildList[i].Update.GetSummary(forceVisibility));

                    if (isLow)
                    {
                        sb.Append("</low>");
                    }
                    
                    sb.Append("\n");
                }
            }

            // The extra newline separates the list from the description only when at least one
            // child line was written.
            if (hasContentBranches)
            {
                sb.Append("\n");
            }

            return sb;
        }

        /// <summary>
        /// Depth-first, parent before children: the update's outcomes are appended, then each child
        /// except exceptUpdate is recursed into. The walk follows event-update children directly,
        /// so outcomes of invisible and Replace updates below this node are included.
        /// </summary>
        private void GetOutcomesOfTree(EventUpdate update, EventUpdate exceptUpdate)
        {
            if (update.OutcomeList != null)
            {
                for (int i = 0; i < update.OutcomeList.Count; i++)
                {
                    _MoralActOutcomeViewList.Add(Game.ViewManager.GetView<MoralActOutcomeView>(update.OutcomeList[i]));
                }
            }

            if (update.ChildList != null)
            {
                for (int i = 0; i < update.ChildList.Count; i++)
                {
                    // Skipping exceptUpdate here drops its whole subtree, not just its own
                    // outcomes.
                    if(update.ChildList[i] != exceptUpdate)
                    {
                        GetOutcomesOfTree(update.ChildList[i], exceptUpdate);
                    }
                }
            }
        }

        /// <summary>
        /// Same depth-first walk as GetOutcomesOfTree, collecting status-event views and skipping
        /// the exceptUpdate subtree.
        /// </summary>
        private void GetStatusEventsOfTree(EventUpdate update, EventUpdate exceptUpdate)
        {
            if (update.StatusEventList != null)
            {
                IList<SocialStatusEvent> eventList = update.StatusEventList;

                for (int i = 0; i < eventList.Count; i++)
                {
                    _StatusEventViewList.Add(Game.ViewManager.GetView<SocialStatusEventView>(eventList[i]));
                }
            }

            if (update.ChildList != null)
            {
                for (int i = 0; i < update.ChildList.Count; i++)
                {
                    if (update.ChildList[i] != exceptUpdate)
                    {
                        GetStatusEventsOfTree(update.ChildList[i], exceptUpdate);
                    }
                }
            }
        }

        /// <summary>
        /// A pooled record of one character's view, summed emotion intensity and initial emotions.
        /// The private constructor leaves Get as the only way to obtain one.
        /// </summary>
        public class CharacterEmotionalImpact : DisposablePooledObject
        {
            public static VisibleUpdate.CharacterEmotionalImpact Get(CharacterView character, float aggregatehappiness, IEnumerable<Feeling> initialEmotions)
            {
                var cei = Get<VisibleUpdate.CharacterEmotionalImpact>(() => new VisibleUpdate.CharacterEmotionalImpact());
                cei.Character = character;
                cei.AggregateHappiness = aggregatehappiness;
                cei.InitialEmotions = initialEmotions;
                return cei;
            }

            public CharacterView Character { get; private set; }

            public IEnumerable<Feeling> InitialEmotions { get; private set; }

            public float AggregateHappiness { get; private set; }

            private CharacterEmotionalImpact()
            {
            }

            /// <summary>
            /// AggregateHappiness is not reset here because Get overwrites it on every reuse.
            /// </summary>
            protected override void OnRelease()
            {
                Character = null;
                InitialEmotions = null;
            }
        }
        
        private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(VisibleUpdate));
    }
}
