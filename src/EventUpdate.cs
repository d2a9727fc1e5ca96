/*
 * Represents one node in a tree of story events (an "update"), holding the text parameters,
 * related characters, emotions, moral outcomes, status events and change records that describe
 * what happened. Instances come from an object pool through Get, which attaches each new update to
 * its parent's child list, and OnRelease returns them with their owned children and change records
 * disposed. Display text is built by looking up keys derived from UpdateName in Parameters and
 * parsing them with ParameterDictionary through Game.ParsingManager. Tree-shaping methods
 * (PromoteChildren, RemoveFromParent, ChopIntoFullyVisibleSubtrees) move children between parents
 * and report each move to Game.UpdateMemoryManager. Visibility is decided by the VisibilityDom
 * that Initialize fetches from the game's domains.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine
{
    /// <summary>
    /// Pooled, persistable event node; a root is an update whose ParentUpdate is null, and every
    /// child is also listed in its parent's _ChildList.
    /// </summary>
    [DebuggerDisplay("{UpdateName}: {Abstraction}")]
    class EventUpdate : DisposablePooledObject, IInitializable, IPersistable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(EventUpdate));

        /// <summary>
        /// Constant false switch that gates the per-update debug logging in OnRelease and
        /// AddChangeRecord.
        /// </summary>
        private static readonly bool IsTraceDebugLogging = false;

        /// <summary>
        /// Cached key builders that map an update name to its text keys, e.g. "Battle" becomes
        /// "Battle.Summary", "Battle.Short" or "Battle.Title".
        /// </summary>
        private static readonly CachedStringOperation GetUpdateSummaryKey = new CachedStringOperation(s => s + ".Summary");
        private static readonly CachedStringOperation GetUpdateShortSummaryKey = new CachedStringOperation(s => s + ".Short");
        private static readonly CachedStringOperation GetUpdateTitleKey = new CachedStringOperation(s => s + ".Title");

        /// <summary>
        /// Cap on _RelatedCharacterByMinImportanceList; once four characters are related,
        /// AddRelatedCharacter and AddInfoCharacter stop adding entries.
        /// </summary>
        public const int MaxRelatedChars = 4;

        public static readonly int MajorAtImportance = 5;

        private Game Game = null;

        /// <summary>
        /// Set by Initialize and cleared on release, so IsVisible and the visibility tree walks
        /// must run only while the update is initialized.
        /// </summary>
        private VisibilityDom VisibilityDom;

        /// <summary>
        /// Holders of this update; IsReferenced drops and disposes those that are no longer alive.
        /// </summary>
        private XList<IEventUpdateReference> ReferenceList = new XList<IEventUpdateReference>();

        /// <summary>
        /// Owned children: OnRelease disposes them along with this update.
        /// </summary>
        private XList<EventUpdate> _ChildList = new XList<EventUpdate>();

        private XList<CharacterByMinimumImportance> _RelatedCharacterByMinImportanceList = new XList<CharacterByMinimumImportance>();

        /// <summary>
        /// Characters mentioned for information only; InfoCharacterList is a read-only wrapper over
        /// this exact list, so the wrapper must be rebuilt whenever the list object is replaced.
        /// </summary>
        private List<Character> _InfoCharacterList = new List<Character>();
        private XList<Character> ShownAdditionallyToList = new XList<Character>();

        /// <summary>
        /// Substitution values used when parsing every summary, title and description of this
        /// update.
        /// </summary>
        [PersistableField]
        private PersistableDictionary<string, object> ParameterDictionary = new PersistableDictionary<string, object>();
        public StoryAbstraction              DefaultChildAbstraction { get; private set; }
        public ContextWhileOpen              ContextWhileOpen       { get; private set; }
        public bool                          IsInterruptForUnrelatedPC { get; private set; }

        public UpdateShownReason ShownReason { get; set; }
        public IList<Character>  InfoCharacterList { get; private set; }
        [PersistableProperty]
        public string       UpdateName          { get; set; }
        [PersistableProperty]
        public StoryAbstraction Abstraction { get; set; }
        [PersistableProperty]
        public EventUpdate ParentUpdate { get; private set; }
        [PersistableProperty]
        public string       DescOverrideKeys { get; private set; }
        [PersistableProperty]
        public WorldTime    TimeOccurred { get; set; }
        [PersistableProperty]
        public UpdateImportanceAlgo ImportanceAlgorithm { get; set; }

        [PersistableProperty]
        public StarSystem Location { get; private set; }

        [PersistableProperty]
        public UpdateChain Chain { get; private set; }

        private XList<EventUpdateChangeRecord> ChangeRecordList = new XList<EventUpdateChangeRecord>();
        private XList<EventEmotion> _EmotionList             = new XList<EventEmotion>();
        private XList<MoralActOutcome> _OutcomeList          = new XList<MoralActOutcome>();
        private XList<SocialStatusEvent> _StatusEventList    = new XList<SocialStatusEvent>();
        [PersistableProperty]
        public string     AudioKey { get; set; }
        [PersistableProperty]
        public string     ImageKey { get; set; }

        /// <summary>
        /// Walks ParentUpdate links recursively until it reaches an update with no parent.
        /// </summary>
        public EventUpdate RootNode
        {
            get
            {
                if (ParentUpdate != null)
                    return ParentUpdate.RootNode;

                return this;
            }
        }

        [PersistableField]
        private bool _IsHidden;

        [PersistableField]
        private UpdateCategory? CategoryOverride = default(UpdateCategory?);

        /// <summary>
        /// Saves only the references that are themselves persistable; loading casts every restored
        /// item back to IEventUpdateReference.
        /// </summary>
        [PersistableProperty]
        private IEnumerable<IPersistable> ReferenceListPersistence
        {
            get { return ReferenceList.OfType<IPersistable>(); }
            set { ReferenceList = new XList<IEventUpdateReference>(value.Cast<IEventUpdateReference>()); }
        }

        [PersistableProperty]
        private IEnumerable<EventUpdate> ChildListPersistence
        {
            get { return _ChildList; }
            set { _ChildList = new XList<EventUpdate>(value); }
        }

        [PersistableProperty]
        private IEnumerable<CharacterByMinimumImportance> RelatedCharactersByMinImportancePersistence
        {
            get { return _RelatedCharacterByMinImportanceList; }
            set { _RelatedCharacterByMinImportanceList = new XList<CharacterByMinimumImportance>(value); }
        }

        /// <summary>
        /// Replacing the list also rebuilds the read-only wrapper; otherwise InfoCharacterList
        /// would keep exposing the discarded list.
        /// </summary>
        [PersistableProperty]
        private IEnumerable<Character> InfoCharacterListPersistence
        {
            get { return _InfoCharacterList; }
            set { _InfoCharacterList = new List<Character>(value); InfoCharacterList = _InfoCharacterList.AsReadOnly(); }
        }

        [PersistableProperty]
        private IEnumerable<Character> ShownAdditionallyToPersistence
        {
            get { return ShownAdditionallyToList; }
            set { ShownAdditionallyToList = new XList<Character>(value); }
        }

        [PersistableProperty]
        private IEnumerable<EventUpdateChangeRecord> ChangeRecordListPersistence
        {
            get { return ChangeRecordList; }
            set { ChangeRecordList = new XList<EventUpdateChangeRecord>(value); }
        }

        [PersistableProperty]
        private IEnumerable<EventEmotion> EventEmotionPersistence
        {
            get { return _EmotionList; }
            set { _EmotionList = new XList<EventEmotion>(value); }
        }

        [PersistableProperty]
        private IEnumerable<MoralActOutcome> OutcomeListPersistence
        {
            get { return _OutcomeList; }
            set { _OutcomeList = new XList<MoralActOutcome>(value); }
        }

        [PersistableProperty]
        private IEnumerable<SocialStatusEvent> StatusEventPersistence
        {
            get { return _StatusEventList; }
            set { _StatusEventList = new XList<SocialStatusEvent>(value); }
        }

        /// <summary>
        /// Returns an explicit override if one was set, otherwise parses the
        /// "&lt;UpdateName&gt;.CategoryIcon" text parameter; any exception while reading or
        /// converting it falls back to Personal.
        /// </summary>
        public UpdateCategory Category
        {
            get
            {
                if (CategoryOverride.HasValue)
                    return CategoryOverride.Value;

                try
                {
                    return Parameters.GetString(UpdateName + ".CategoryIcon").FromString();
                }
                catch
                {
                    return UpdateCategory.Personal;
                }
            }
            set
            {
                CategoryOverride = value;
            }
        }

        public IList<EventUpdate> ChildList
        {
            get { return _ChildList.AsReadOnlyReuse(); }
        }

        public IList<CharacterByMinimumImportance> RelatedCharacterByMinImportanceList
        {
            get { return _RelatedCharacterByMinImportanceList.AsReadOnlyReuse(); }
        }

        public IList<EventEmotion> EmotionList
        {
            get { return _EmotionList.AsReadOnlyReuse(); }
        }

        public IList<MoralActOutcome> OutcomeList
        {
            get { return _OutcomeList.AsReadOnlyReuse(); }
        }

        public IList<SocialStatusEvent> StatusEventList
        {
            get { return _StatusEventList.AsReadOnlyReuseSafe(); }
        }

        /// <summary>
        /// Changing the flag has side effects: hiding logs an error when emotions are already
        /// attached, and un-hiding reports the reveal to Game.Events.
        /// </summary>
        public bool IsHidden
        {
            get { return _IsHidden; }
            set
            {
                if (_IsHidden != value)
                {
                    _IsHidden = value;
                    if (_IsHidden)
                    {
                        if (_EmotionList.Count > 0)
                            Log.Error("Update " + UpdateName + " is being flagged as hidden, but emotions have already been triggered on it.  This currently creates bad behaviour by the emotion system - please flag an update as hidden before you trigger any associated emotions.");
                    }
                    else
                        Game.Events.OnUpdateRevealed(this);
                }
            }
        }

        /// <summary>
        /// Sums outcome strengths first; if they cancel to zero, status event strengths are added
        /// onto that same total. For example, outcomes +2 and -2 give 0, then a status event of 3
        /// makes the total 3 and returns true.
        /// </summary>
        public bool HasPublicOpinionConsequences
        {
            get
            {
                int total = 0;
                for (int i = 0; i < _OutcomeList.Count; i++)
                    total += _OutcomeList[i].Strength;
                if (total != 0)
                    return true;

                for (int i = 0; i < _StatusEventList.Count; i++)
                    total += _StatusEventList[i].Strength;
                if (total != 0)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Private so that instances are created only through Get and the pool.
        /// </summary>
        private EventUpdate()
        {
            InfoCharacterList = _InfoCharacterList.AsReadOnly();
        }

        /// <summary>
        /// Takes an instance from the pool and sets every field that OnRelease leaves untouched
        /// (name, keys, interrupt flag, time, importance algorithm), so a reused object carries
        /// nothing from its previous use. A root update is always given LeakyIndependent
        /// abstraction whatever was passed, and a child registers itself in its parent's child
        /// list.
        /// </summary>
        public static EventUpdate Get(Game game, string updateName, EventUpdate parentUpdate, StoryAbstraction abstraction, ContextWhileOpen contextWhileOpen, StoryAbstraction defaultChildAbstraction)
        {
            var update = DisposablePooledObject.Get(() => new EventUpdate(), 128);

            update.Game = game;
            update.UpdateName = updateName;
            update.ParentUpdate = parentUpdate;
            update.Abstraction = abstraction;
            update.ContextWhileOpen = contextWhileOpen;
            update.DefaultChildAbstraction = defaultChildAbstraction;

            if (update.ParentUpdate == null)
                update.Abstraction = StoryAbstraction.LeakyIndependent;

            update.TimeOccurred = game.Galaxy.CurrentTime;
            update.ImportanceAlgorithm = UpdateImportanceAlgo.Maximum;
            // Initialize must run before any visibility query because it supplies Game and
            // VisibilityDom.
            update.Initialize(game);
            update.ImageKey = null;
            update.AudioKey = null;
            update.DescOverrideKeys = null;
            update.IsInterruptForUnrelatedPC = false;

            if (update.ParentUpdate != null)
            {
                update.ParentUpdate = parentUpdate;
                update.ParentUpdate._ChildList.Add(update);
            }

            return update;
        }

        public override string ToString()
        {
            return GetSummary(true).ToString();
        }

        /// <summary>
        /// Releases children and change records with this update, while the character, emotion,
        /// outcome and status lists are only emptied, since their items are not disposed here.
        /// </summary>
        protected override void OnRelease()
        {
            if (IsTraceDebugLogging)
                Log.Debug(UpdateName + " being released back to pool");

            base.OnRelease();

            Game = null;
            VisibilityDom = null;

            ReferenceList.Clear();

            _ChildList.DisposeContentsAndClear();
            _RelatedCharacterByMinImportanceList.Clear();

            _InfoCharacterList.Clear();
            ShownAdditionallyToList.Clear();
            ChangeRecordList.DisposeContentsAndClear();
            _EmotionList.Clear();
            _OutcomeList.Clear();
            _StatusEventList.Clear();

            _IsHidden = false;
            CategoryOverride = default(UpdateCategory?);

            ParameterDictionary.Clear();

            ParentUpdate = null;

            Location = null;

            Chain = null;
        }

        public void Initialize(Game game)
        {
            Game = game;

            VisibilityDom = Game.Domains.Get<VisibilityDom>();
        }

        public void AddReference(IEventUpdateReference reference)
        {
            ReferenceList.Add(reference);
        }

        public void RemoveReference(IEventUpdateReference reference)
        {
            ReferenceList.Remove(reference);
        }

        /// <summary>
        /// Walks the references backwards so RemoveAt does not skip entries, disposing and removing
        /// the dead ones. Children are checked with |= rather than an early return, so every
        /// subtree gets pruned even after one live reference is found.
        /// </summary>
        public bool IsReferenced()
        {
            bool isReferenced = false;

            for (int i = ReferenceList.Count - 1; i >= 0; i--)
            {
                var reference = ReferenceList[i];

                if (reference.IsAlive())
                {
                    isReferenced = true;
                }
                else
                {
                    if (reference is IDisposable)
                        (reference as IDisposable).Dispose();
                    ReferenceList.RemoveAt(i);
                }
            }

            for (int i = 0; i < _ChildList.Count; i++)
                isReferenced |= _ChildList[i].IsReferenced();

            return isReferenced;
        }

        public void SetUpdateChainLocal(UpdateChain chain)
        {
            Chain = chain;
        }

        /// <summary>
        /// Moves every child up one level to this update's parent, or makes them roots with
        /// LeakyDependent abstraction when this update has no parent. Each move is reported with
        /// this update as the old parent, and the list is emptied at the end so the children are no
        /// longer owned here.
        /// </summary>
        internal void PromoteChildren()
        {
            for (int i = 0; i < _ChildList.Count; i++)
            {
                var child = _ChildList[i];

                if (ParentUpdate == null)
                    child.Abstraction = StoryAbstraction.LeakyDependent;
                else
                    ParentUpdate._ChildList.Add(child);

                child.ParentUpdate = ParentUpdate;
                Game.UpdateMemoryManager.OnChangeParent(child, this);
            }

            _ChildList.Clear();
        }

        /// <summary>
        /// Detaches this update from its parent and reports the change with the former parent; a
        /// root is left unchanged.
        /// </summary>
        public void RemoveFromParent()
        {
            if (ParentUpdate != null)
            {
                EventUpdate oldParent = ParentUpdate;
                ParentUpdate._ChildList.Remove(this);
                ParentUpdate = null;
                Game.UpdateMemoryManager.OnChangeParent(this, oldParent);
            }
        }

        /// <summary>
        /// Copies the fields that control how the update is shown, but not its children, emotions,
        /// change records, parent or time. Related-character entries are copied as new objects
        /// because AddRelatedCharacter changes existing entries in place through MaxThresholdWith.
        /// </summary>
        public void CopyPresentationFrom(EventUpdate otherUpdate)
        {
            ShownAdditionallyToList.Clear();
            ShownAdditionallyToList.AddRange(otherUpdate.ShownAdditionallyToList);

            ParameterDictionary.Clear();
            ParameterDictionary.Add(otherUpdate.ParameterDictionary);

            _RelatedCharacterByMinImportanceList.Clear();
            for (int i = 0; i < otherUpdate._RelatedCharacterByMinImportanceList.Count; i++)
                _RelatedCharacterByMinImportanceList.Add(new CharacterByMinimumImportance(otherUpdate._RelatedCharacterByMinImportanceList[i].Character, otherUpdate._RelatedCharacterByMinImportanceList[i].MinimumImportance));

            UpdateName = otherUpdate.UpdateName;
            DescOverrideKeys = otherUpdate.DescOverrideKeys;
            ImportanceAlgorithm = otherUpdate.ImportanceAlgorithm;
            Location = otherUpdate.Location;
            CategoryOverride = otherUpdate.CategoryOverride;
            AudioKey = otherUpdate.AudioKey;
            ImageKey = otherUpdate.ImageKey;
        }

        /// <summary>
        /// An empty DescOverrideKeys means no description text at all, while null means the default
        /// "&lt;UpdateName&gt;.Description" key.
        /// </summary>
        public void ClearDescription()
        {
            DescOverrideKeys = string.Empty;
        }

        /// <summary>
        /// Builds a ';'-separated key list for GetDescription. From null it prepends an empty
        /// segment so the default description still comes first: null plus "Won" gives ";Won". From
        /// empty, only the new key is kept.
        /// </summary>
        public void AddDescription(string parseKey)
        {
            if (DescOverrideKeys == null)
                DescOverrideKeys = ";" + parseKey;
            else if (DescOverrideKeys == string.Empty)
                DescOverrideKeys = parseKey;
            else
                DescOverrideKeys = DescOverrideKeys + ";" + parseKey;
        }

        /// <summary>
        /// Appends an empty segment, which GetDescription renders as the default description; from
        /// the empty state it simply returns to null, the default-only state.
        /// </summary>
        public void AddDefaultDescription()
        {
            if (DescOverrideKeys == string.Empty)
                DescOverrideKeys = null;
            else
                DescOverrideKeys += ";";
        }

        public void AddChangeRecord(EventUpdateChangeRecord record)
        {
            if (IsTraceDebugLogging)
                Log.Debug("Added {" + record.ToString() + "} to " + UpdateName);

            ChangeRecordList.Add(record);
        }

        public bool IsVisible()
        {
            return VisibilityDom.IsVisible(this);
        }

        /// <summary>
        /// Pre-order search that stops at the first visible update in this subtree.
        /// </summary>
        public bool AreAnyVisible()
        {
            if (VisibilityDom.IsVisible(this))
                return true;

            for (int i = 0; i < _ChildList.Count; i++)
                if (_ChildList[i].AreAnyVisible())
                    return true;

            return false;
        }

        /// <summary>
        /// Splits the tree so that every entry added to visibleSubtreeList is a visible root. An
        /// invisible update detaches all of its children, and a visible one detaches only its
        /// invisible children.
        /// </summary>
        public void ChopIntoFullyVisibleSubtrees(List<EventUpdate> visibleSubtreeList)
        {
            bool selfVisible = IsVisible();
            if (selfVisible && ParentUpdate == null)
                visibleSubtreeList.Add(this);

            for (int i = 0; i < _ChildList.Count; i++)
            {
                var child = _ChildList[i];

                if (!selfVisible)
                {
                    // The parent is cleared before recursing so that the child, if visible, sees
                    // itself as a root and adds itself to the result list.
                    child.ParentUpdate = null;
                    Game.UpdateMemoryManager.OnChangeParent(child, this);
                }

                // The recursion runs before the removal check so that an invisible child still
                // passes its own visible descendants up as new roots.
                child.ChopIntoFullyVisibleSubtrees(visibleSubtreeList);

                if (selfVisible && !child.IsVisible())
                {
                    child.ParentUpdate = null;
                    _ChildList.RemoveAt(i);
                    // Steps the index back because RemoveAt shifted the next child into this slot.
                    i--;
                    Game.UpdateMemoryManager.OnChangeParent(child, this);
                }
            }

            // Every child of an invisible update has already been detached above, so only the list
            // itself still needs emptying.
            if (!selfVisible)
                _ChildList.Clear();
        }

        /// <summary>
        /// Collects emotions depth-first, skipping the whole subtree rooted at exceptUpdate, which
        /// is compared by reference.
        /// </summary>
        public void PopulateResultingEmotionsOfTree(List<EventEmotion> emotionList, EventUpdate exceptUpdate = null)
        {
            emotionList.AddFromList(_EmotionList);
            for (int i = 0; i < _ChildList.Count; i++)
            {
                if ((object)_ChildList[i] != (object)exceptUpdate)
                    _ChildList[i].PopulateResultingEmotionsOfTree(emotionList, exceptUpdate);
            }
        }

        /// <summary>
        /// Null keys are ignored; the dictionary is recreated if it is missing.
        /// </summary>
        public void SetParameter(string key, object value)
        {
            if (key != null)
            {
                if (ParameterDictionary == null)
                    ParameterDictionary = new PersistableDictionary<string, object>();

                ParameterDictionary[key] = value;
            }
        }

        public void AddRelatedCharacter(Character character, string useParameterName)
        {
            AddRelatedCharacter(character, MinimumImportance.PlayerOnly, useParameterName);
        }

        /// <summary>
        /// A character already present keeps its position and merges the new threshold through
        /// MaxThresholdWith; a new one is added only while fewer than four are related. The
        /// optional parameter is set even when the list is full.
        /// </summary>
        public void AddRelatedCharacter(Character character, MinimumImportance minImportance = MinimumImportance.PlayerOnly, string useParameterName = null)
        {
            if (character != null)
            {
                // Catches a character from a different Game instance, such as one left over from a
                // pooled object.
                Error.Assert(character.Game == Game, "We've just had some kind of memory leak!");

                if (_RelatedCharacterByMinImportanceList.Count < MaxRelatedChars)
                {
                    CharacterByMinimumImportance existing = null;
                    for (int i = 0; i < _RelatedCharacterByMinImportanceList.Count; i++)
                    {
                        if ((object)_RelatedCharacterByMinImportanceList[i].Character == (object)character)
                        {
                            existing = _RelatedCharacterByMinImportanceList[i];
                            break;
                        }
                    }

                    if (existing == null)
                        _RelatedCharacterByMinImportanceList.Add(new CharacterByMinimumImportance(character, minImportance));
                    else
                        existing.MaxThresholdWith(minImportance);
                }
                    
                if (useParameterName != null)
                    SetParameter(useParameterName, character);
            }
        }

        public void AddRelatedCharacters(IEnumerable<Character> characters, MinimumImportance visibilityLevel = MinimumImportance.PlayerOnly)
        {
            foreach (var character in characters)
                AddRelatedCharacter(character, visibilityLevel);
        }

        /// <summary>
        /// Moves the matching entry to index 0, making it the primary character; the scan starts at
        /// 1 because index 0 is already primary.
        /// </summary>
        public void ResetPrimaryCharacter(Character relatedCharacter)
        {
            for (int i = 1; i < _RelatedCharacterByMinImportanceList.Count; i++)
            {
                var kvp = _RelatedCharacterByMinImportanceList[i];

                if ((object)kvp.Character == (object)relatedCharacter)
                {
                    _RelatedCharacterByMinImportanceList.RemoveAt(i);
                    _RelatedCharacterByMinImportanceList.Insert(0, kvp);
                }
            }
        }

        /// <summary>
        /// Returns false when there is no player character, and compares entries by reference.
        /// </summary>
        public bool IsRelatedToPC()
        {
            var pc = Game.PlayerCharacter;
            if (pc != null)
            {
                for (int i = 0; i < _RelatedCharacterByMinImportanceList.Count; i++)
                    if ((object)_RelatedCharacterByMinImportanceList[i].Character == (object)pc)
                        return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the character only while the related list has room and the character is neither
        /// already an info character nor a related one. The parameter is set regardless, even when
        /// the character is null.
        /// </summary>
        public void AddInfoCharacter(Character character, string useParameterName = null)
        {
            if (character != null)
            {
                if (_RelatedCharacterByMinImportanceList.Count < MaxRelatedChars && !_InfoCharacterList.Contains(character))
                {
                    bool isRelated = false;
                    for (int i = 0; i < _RelatedCharacterByMinImportanceList.Count; i++)
                        if ((object)_RelatedCharacterByMinImportanceList[i].Character == (object)character)
                            isRelated = true;

                    if (!isRelated)
                        _InfoCharacterList.Add(character);
                }
            }

            if (useParameterName != null)
                SetParameter(useParameterName, character);
        }

        /// <summary>
        /// Duplicates are ignored, and once an interrupt for a player character has been requested
        /// the flag stays true.
        /// </summary>
        public void AddShownAdditionalToCharacter(Character character, bool isInterrupt = false)
        {
            if (character != null)
            {
                if (!ShownAdditionallyToList.Contains(character))
                    ShownAdditionallyToList.Add(character);
                IsInterruptForUnrelatedPC = IsInterruptForUnrelatedPC || ((isInterrupt && character.IsPlayerCharacter()));
            }
        }

        public bool IsShownAdditionallyToPlayerCharacter()
        {
            for (int i = 0; i < ShownAdditionallyToList.Count; i++)
                if (ShownAdditionallyToList[i].IsPlayerCharacter())
                    return true;

            return false;
        }

        public void SetLocation(StarSystem location, string useParameterName = null)
        {
            Location = location;

            if (useParameterName != null)
                SetParameter(useParameterName, location);
        }

        public void AddEmotion(EventEmotion emotion)
        {
            _EmotionList.Add(emotion);
        }

        public void AddOutcome(MoralActOutcome outcome)
        {
            _OutcomeList.Add(outcome);
        }

        public void AddStatusEvent(SocialStatusEvent statusEvent)
        {
            _StatusEventList.Add(statusEvent);
        }

        public Dictionary<string, object> GetParameterDictionary()
        {
            return ParameterDictionary;
        }

        public bool HasParameter(string paramName)
        {
            return ParameterDictionary.ContainsKey(paramName);
        }

        /// <summary>
        /// Delegates to the game's importance calculator.
        /// </summary>
        public int GetImportance(StringBuilder calcDebug = null)
        {
            return Game.Events.ImportanceCalculator.Calculate(this);
        }

        /// <summary>
        /// Uses the Summary text, falls back to the Title text, and returns "Unsummarized" when
        /// neither key has a value; GetTitle checks the same two keys in the opposite order.
        /// </summary>
        public LazyText GetSummary(bool forceVisibility = false)
        {
            var key = GetUpdateSummaryKey.Map(UpdateName);
            if (!Parameters.IsKeyPresentWithValue(key))
            {
                key = GetUpdateTitleKey.Map(UpdateName);
                if (!Parameters.IsKeyPresentWithValue(key))
                    return LazyText.Get("Unsummarized");
                return Game.ParsingManager.AppendParsedTextByKey(key, ParameterDictionary, new TextContext(forceVisibility, TimeOccurred));
            }
            return Game.ParsingManager.AppendParsedTextByKey(key, ParameterDictionary, new TextContext(forceVisibility, TimeOccurred));
        }

        /// <summary>
        /// Falls back to the full summary, which has its own fallbacks, when no Short key has a
        /// value.
        /// </summary>
        public LazyText GetShortSummary(bool forceVisibility)
        {
            var key = GetUpdateShortSummaryKey.Map(UpdateName);
            if (!Parameters.IsKeyPresentWithValue(key))
                return GetSummary(forceVisibility);
            return Game.ParsingManager.AppendParsedTextByKey(key, ParameterDictionary, new TextContext(forceVisibility, TimeOccurred));
        }

        public LazyText GetTitle(bool forceVisibility = false)
        {
            var key = GetUpdateTitleKey.Map(UpdateName);
            if (!Parameters.IsKeyPresentWithValue(key))
            {
                key = GetUpdateSummaryKey.Map(UpdateName);
                if (!Parameters.IsKeyPresentWithValue(key))
                    return LazyText.Get("Untitled");
                return Game.ParsingManager.AppendParsedTextByKey(key, ParameterDictionary, new TextContext(forceVisibility, TimeOccurred));
            }
            return Game.ParsingManager.AppendParsedTextByKey(key, ParameterDictionary, new TextContext(forceVisibility, TimeOccurred));
        }

        /// <summary>
        /// With DescOverrideKeys ";Won;!Misc.Note" and UpdateName "Battle", the segments give
        /// Battle.Description, Battle.Description.Won and Misc.Note in that order; '!' marks a key
        /// used as written. Change records follow after one blank line, each on its own line.
        /// </summary>
        public LazyText GetDescription(bool forceVisibility = false)
        {
            var builder = LazyText.Get();

            if (DescOverrideKeys == null)
            {
                if (Parameters.IsKeyPresent(UpdateName + ".Description"))
                    builder.Append(Game.ParsingManager.AppendParsedTextByKey(UpdateName + ".Description", ParameterDictionary, new TextContext(forceVisibility, TimeOccurred)));
            }
            else if (DescOverrideKeys != string.Empty)
            {
                var keys = DescOverrideKeys.Split(';');
                for (int i = 0; i < keys.Length; i++)
                {
                    if (keys[i] == string.Empty)
                        builder.Append(Game.ParsingManager.AppendParsedTextByKey(UpdateName + ".Description", ParameterDictionary, new TextContext(forceVisibility, TimeOccurred)));
                    else if (keys[i][0] == '!')
                        builder.Append(Game.ParsingManager.AppendParsedTextByKey(keys[i].Substring(1), ParameterDictionary, new TextContext(forceVisibility, TimeOccurred)));
                    else
                        builder.Append(Game.ParsingManager.AppendParsedTextByKey(UpdateName + ".Description." + keys[i], ParameterDictionary, new TextContext(forceVisibility, TimeOccurred)));
                }
            }

            if (ChangeRecordList.Count > 0)
                builder.Append(Environment.NewLine);

            for (int i = 0; i < ChangeRecordList.Count; i++)
                builder.Append(Environment.NewLine, ChangeRecordList[i]);

            return builder;
        }

        /// <summary>
        /// An explicit ImageKey wins, then the "&lt;UpdateName&gt;.Image" parameter, then the
        /// "default_event" fallback.
        /// </summary>
        public string GetImageRef(bool forceVisibility = false)
        {
            if (!string.IsNullOrEmpty(ImageKey))
                return ImageKey;

            var key = Parameters.GetString(UpdateName + ".Image");
            if (string.IsNullOrEmpty(key))
                return "default_event";

            return key;
        }

        public string GetAudioRef()
        {
            // if the update's Text Parameters have an audio key, use that
            if (Parameters.IsKeyPresent(UpdateName + ".Audio"))
                return Parameters.GetString(UpdateName + ".Audio");

            // Otherwise use the (usually null) AudioKey directly
            return AudioKey;
        }

        /// <summary>
        /// Returns null when no "&lt;UpdateName&gt;.Help" key is present.
        /// </summary>
        public string GetHelpTopics()
        {
            if (Parameters.IsKeyPresent(UpdateName + ".Help"))
                return Parameters.GetString(UpdateName + ".Help");

            return null;
        }
    }
}
