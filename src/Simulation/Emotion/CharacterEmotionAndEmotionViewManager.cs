/*
 * Tracks each character's emotions, turns them into a happiness score, and builds nested feeling
 * lists for display and debugging. CharacterEmotion keeps two lists. Active emotions are updated
 * before each tick and counted toward happiness. Finished emotions are kept while they still name
 * a responsible party, and are trimmed once they produce no approval. Happiness adds the
 * character's own active intensities to the empathy and pride that related living characters'
 * visible emotions cause, then squashes the total with tanh; it is recorded after every tick.
 * EmotionViewManager reads those lists to group feelings into event, ongoing and empathy sections,
 * and walks event update trees to sum or list the emotions one character felt.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Emotion
{
    /// <summary>
    /// Per-character component. Only EmotionList feeds happiness, while FinishedEmotionList keeps
    /// finished emotions alive for their responsible parties.
    /// </summary>
    [AttachOnCreate(typeof (Character))]
    internal class CharacterEmotion : CharacterComponent, IPersistable, IPreTickEventHandler, ISimulationTriggerHandler, IIdentifiesIfEnabled,
        IPostTickEventHandler, ITrimmable, IDebugActionFactory, IDebugGetDataFactory
    {
        /// <summary>
        /// Active emotions. An emotion leaves this list when PreTickEvent finds it finished, when
        /// Remove matches it, or when OnDisable clears the list.
        /// </summary>
        private PooledEnumeratorList<InternalEmotion> EmotionList = new PooledEnumeratorList<InternalEmotion>();
        /// <summary>
        /// Finished emotions that still had at least one responsible party when they ended. They
        /// stay here until Trim finds they no longer generate approval, and they never count toward
        /// happiness.
        /// </summary>
        private List<InternalEmotion> FinishedEmotionList = new List<InternalEmotion>();
        /// <summary>
        /// Stays null until OnStart runs, and Add dereferences it, so emotions must not be added
        /// before the component has started.
        /// </summary>
        private CharacterApprovalFromEmotion ApprovalFromEmotion;
        private RelationshipsDom RelationshipsDom;
        /// <summary>
        /// Saved with the game; PostTickEvent refreshes it from GetHappiness once per tick.
        /// </summary>
        [PersistableProperty]
        public float LastTickHappiness { get; private set; }
        private EmotionDom EmotionDom;
        /// <summary>
        /// Active emotions come first, then finished ones; each access builds a new lazy sequence
        /// over the two current lists.
        /// </summary>
        public IEnumerable<InternalEmotion> AllEmotions => EmotionList.Concat(FinishedEmotionList);
        /// <summary>
        /// Other characters' GetHappiness and the view manager read this list, so anything removed
        /// from EmotionList stops affecting them at once.
        /// </summary>
        public IList<InternalEmotion> ActiveEmotionList => EmotionList.AsReadOnly();

        public override void OnAttach()
        {
            RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();
        }

        public override void OnStart()
        {
            ApprovalFromEmotion = Character.Get<CharacterApprovalFromEmotion>();
        }

        /// <summary>
        /// Trims every emotion, then drops finished ones that no longer generate approval. If the
        /// component is disabled and no finished emotion remains, the component detaches itself.
        /// </summary>
        public void Trim()
        {
            for (int i = 0; i < EmotionList.Count; i++)
            {
                EmotionList[i].Trim();
            }
            for (int i = 0; i < FinishedEmotionList.Count; i++)
            {
                FinishedEmotionList[i].Trim();
                if (FinishedEmotionList[i].IsNoLongerGeneratingAnyApproval())
                {
                    FinishedEmotionList.RemoveAt(i);
                    // Steps back after RemoveAt so the element that shifted into slot i is checked
                    // too. For example, with three items and index 0 removed, the old index 1 is
                    // checked next.
                    i--;
                }
            }
            // Detaching only once the finished list is empty keeps approval still owed by earlier
            // emotions alive while the component is disabled.
            if (!IsEnabled &&
                FinishedEmotionList.Count == 0)
            {
                Detach();
            }
        }

        /// <summary>
        /// Finishes every active emotion, moves those with a responsible party to the finished
        /// list, and then empties the active list. A disabled character therefore adds nothing to
        /// others' empathy.
        /// </summary>
        public override void OnDisable()
        {
            for (int i = 0; i < EmotionList.Count; i++)
            {
                EmotionList[i].Finish();
                if (EmotionList[i].ResponsiblePartyList.Any())
                {
                    FinishedEmotionList.Add(EmotionList[i]);
                }
            }
            EmotionList.Clear();
        }

        /// <summary>
        /// Advances each active emotion by one pre-tick step and takes out any that finished.
        /// Finished emotions with a responsible party go to the finished list, and the rest are
        /// dropped.
        /// </summary>
        public void PreTickEvent()
        {
            for (int i = 0; i < EmotionList.Count; i++)
            {
                EmotionList[i].PreTickUpdate();
                if (EmotionList[i].IsFinished)
                {
                    if (EmotionList[i].ResponsiblePartyList.Any())
                    {
                        FinishedEmotionList.Add(EmotionList[i]);
                    }
                    EmotionList.RemoveAt(i);
                    // Keeps the loop index aligned after removal so the next emotion is not
                    // skipped.
                    i--;
                }
            }
        }

        public void PostTickEvent()
        {
            LastTickHappiness = GetHappiness();
        }

        /// <summary>
        /// The save and load hooks for both lists. On load, each setter builds a new list from the
        /// stored sequence.
        /// </summary>
        [PersistableProperty]
        private IEnumerable<InternalEmotion> ActiveEmotionPersistance
        {
            get { return EmotionList; }
            set { EmotionList = new PooledEnumeratorList<InternalEmotion>(value); }
        }

        [PersistableProperty]
        private IEnumerable<InternalEmotion> FinishedEmotionPersistance
        {
            get { return FinishedEmotionList; }
            set { FinishedEmotionList = new List<InternalEmotion>(value); }
        }

        /// <summary>
        /// Each debug action opens a blank event update, adds a debug emotion to this character
        /// inside it, and closes it again, so the emotion is tied to an update the same way event
        /// emotions are.
        /// </summary>
        public IEnumerable<DebugAction> GetDebugActions()
        {
            yield return new DebugAction("Emotion: +Happiness", () =>
            {
                EventUpdate update = Game.Events.OpenUpdate("General.BlankUpdate", Evaluator.ContextWhileOpen.Normal,
                    Evaluator.StoryAbstraction.TightDependent);
                EmotionDom.AddEventEmotion(update, "Emotion.DebugPositiveEmotion", Character, null, 1);
                Game.Events.CloseUpdate(update);
            });
            yield return new DebugAction("Emotion: -Happiness", () =>
            {
                EventUpdate update = Game.Events.OpenUpdate("General.BlankUpdate", Evaluator.ContextWhileOpen.Normal,
                    Evaluator.StoryAbstraction.TightDependent);
                EmotionDom.AddEventEmotion(update, "Emotion.DebugNegativeEmotion", Character, null, 1);
                Game.Events.CloseUpdate(update);
            });
        }

        IEnumerable<DebugGetData> IDebugGetDataFactory.GetDebugGetDatas()
        {
            // Uses the view manager's dump with invisible emotions included.
            yield return new DebugGetData("Emotion: Show all", DebugVisibility.Internal, () => LazyText.Get(EmotionDom.ViewManager.DumpEmotionListHierarchical(Character)));
        }

        /// <summary>
        /// The last value GetHappiness computed, valid only for the moment stored in CacheTime.
        /// </summary>
        private float CachedHappiness;

        private WorldTime CacheTime = null;

        /// <summary>
        /// Returns the cached value only when the last computation happened at the current galaxy
        /// time with a non-zero subtick. Otherwise it recomputes, which also refreshes the cache.
        /// At subtick 0 every call recomputes.
        /// </summary>
        public float GetHappinessCached()
        {
            if (CacheTime == null ||
                CacheTime.SubTick == 0 ||
                !CacheTime.IsTheSameAs(Game.Galaxy.CurrentTime))
            {
                return GetHappiness();
            }
            return CachedHappiness;
        }

        /// <summary>
        /// Starts from the sum of this character's own active intensities. For each relationship to
        /// a living character, it adds the empathy and pride intensities of that character's
        /// non-hidden active emotions. The relationship's empathy factor is used only to drop
        /// emotions whose scaled size does not exceed EmotionDom.MinAbsIntensity. With no emotions
        /// the result is tanh(0) = 0.
        /// </summary>
        public float GetHappiness()
        {
            float sumHappiness = EmotionList.SumList(m => m.Intensity);
            IList<CharacterRelationship> relList = Character.RelationshipList;
            for (int r = 0; r < relList.Count; r++)
            {
                CharacterRelationship rel = relList[r];
                if (!rel.TargetCharacter.IsAlive())
                    continue;
                float empathy = rel.GetHappinesEmpathy();
                // Reads the other character's active list only, so their finished emotions never
                // spread through empathy.
                IList<InternalEmotion> theirEmotionList = rel.TargetCharacter.Get<CharacterEmotion>().ActiveEmotionList;
                for (int e = 0; e < theirEmotionList.Count; e++)
                {
                    InternalEmotion emotion = theirEmotionList[e];
                    if (emotion.IsHiddenToAllOther())
                        continue;
                    if (EmotionDom.MinAbsIntensity < Math.Abs(emotion.Intensity*empathy))
                    {
                        sumHappiness += emotion.GetEmpathyIntensity(Character) + emotion.GetPrideIntensity(Character);
                    }
                }
            }
            // Updating the cache here means any direct call also feeds later GetHappinessCached
            // calls at the same time.
            CacheTime = Game.Galaxy.CurrentTime;
            // Tanh keeps the score strictly between -1 and 1. For example, a raw sum of 0.5 gives
            // about 0.462, and a raw sum of 3 gives about 0.995.
            CachedHappiness = (float)Math.Tanh(sumHappiness);
            return CachedHappiness;
        }

        /// <summary>
        /// Ignored while the character is disabled. Added is called before the check, and an
        /// emotion that is already finished afterwards is discarded without reaching either list or
        /// the approval component.
        /// </summary>
        public void Add(InternalEmotion emotion)
        {
            if (!Character.IsEnabled)
            {
                return;
            }
            emotion.Added();
            if (!emotion.IsFinished)
            {
                EmotionList.Add(emotion);
                ApprovalFromEmotion.EmotionAdded(emotion);
                return;
            }
        }

        /// <summary>
        /// Matches by reference, so only this exact instance is removed.
        /// </summary>
        public bool Remove(InternalEmotion emotion)
        {
            return Remove<InternalEmotion>(m => m == emotion);
        }

        /// <summary>
        /// Removes at most one emotion: the first active one of type T that satisfies the
        /// predicate, or the first of type T at all when no predicate is given. It finishes that
        /// emotion, keeps it as finished if it has a responsible party, and returns whether
        /// anything was removed.
        /// </summary>
        public bool Remove<T>(Func<T, bool> predicate = null) where T : InternalEmotion
        {
            for (int i = 0; i < EmotionList.Count; i++)
            {
                T emotion = EmotionList[i] as T;
                if (emotion == null)
                {
                    continue;
                }
                if (predicate == null ||
                    predicate(emotion))
                {
                    emotion.Finish();
                    EmotionList.RemoveAt(i);
                    if (emotion.ResponsiblePartyList.Any())
                    {
                        FinishedEmotionList.Add(emotion);
                    }
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Builds the data behind emotion displays and debug dumps from CharacterEmotion lists and
    /// event update trees; it holds no state between calls other than its scratch list.
    /// </summary>
    internal class EmotionViewManager : IIntegrityChecker
    {
        /// <summary>
        /// Shared by SumVisibleEmotionIntensity and GetInitialVisibleEmotions. It is cleared before
        /// filling and after reading, so it holds nothing between calls.
        /// </summary>
        private readonly List<EventEmotion> ScratchEmotionList = new List<EventEmotion>();
        private Game Game;
        private PersonalDom PersonalDom;
        private EmotionDom EmotionDom;
        private OpinionDom OpinionDom;
        private VisibilityDom VisibilityDom;
        private RelationshipsDom RelationshipsDom;

        public EmotionViewManager(Game game)
        {
            Game = game;
            PersonalDom = Game.Domains.Get<PersonalDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();
            OpinionDom = Game.Domains.Get<OpinionDom>();
            VisibilityDom = Game.Domains.Get<VisibilityDom>();
            RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
        }

        public void IntegrityCheck(IntegrityReport report)
        {
        }

        /// <summary>
        /// Returns top-level Events, Ongoing and Empathy feelings, plus Unknown when something was
        /// hidden, or an empty list for a dead character. When alsoGetInvisibleToPlayer is false,
        /// zero-intensity emotions are skipped silently, and invisible ones are skipped but flagged
        /// as unknown.
        /// </summary>
        public List<Feeling> GetEmotionListHierarchical(Character character, bool alsoGetInvisibleToPlayer)
        {
            List<Feeling> output = new List<Feeling>();
            if (!character.IsAlive())
            {
                return output;
            }
            bool unknownEmotions = false;
            List<Utility.Tuple<EventUpdate, List<Feeling>>> updateLinkedList = new List<Utility.Tuple<EventUpdate, List<Feeling>>>();
            List<Feeling> ongoingList = new List<Feeling>();
            CharacterEmotion emotionComponent = character.Get<CharacterEmotion>();
            // events
            foreach (InternalEmotion emotion in emotionComponent.ActiveEmotionList)
            {
                if (!alsoGetInvisibleToPlayer &&
                    emotion.Intensity == 0)
                {
                    continue;
                }
                if (!alsoGetInvisibleToPlayer &&
                    !emotion.IsVisible)
                {
                    unknownEmotions = true;
                    continue;
                }
                Feeling emotionFeeling = new Feeling(emotion.Intensity, emotion.GetDescription(), emotion.ModifierImpactList, null);
                // look for emotions whose updates are related
                // put them in a similar feeling structure
                emotionFeeling.BucketFeelingByUpdate(emotion, updateLinkedList, ongoingList);
            }
            // Orders update groups newest first: a group whose update occurred later compares as
            // -1, and equal times keep a 0 result.
            updateLinkedList.Sort((t1, t2) => (t1.Item1.TimeOccurred.IsLaterThan(t2.Item1.TimeOccurred)
                ? -1
                : (t2.Item1.TimeOccurred.IsLaterThan(t1.Item1.TimeOccurred) ? 1 : 0)));
            List<Feeling> eventList = new List<Feeling>();
            foreach (Utility.Tuple<EventUpdate, List<Feeling>> t in updateLinkedList)
            {
                // A group with one feeling is shown as that feeling; a group with several is
                // nested under the update's short summary.
                if (t.Item2.Count == 1)
                {
                    eventList.Add(t.Item2[0]);
                }
                else
                {
                    eventList.Add(Feeling.FromList(t.Item1.GetShortSummary(false), t.Item2, true));
                }
            }
            // Each section still appears when empty, labelled "(None)", so the output always
            // starts with Events and Ongoing entries.
            if (eventList.Count == 0)
            {
                output.Add(new Feeling(LazyText.Get("Events (None)")));
            }
            else
            {
                output.Add(Feeling.FromList(LazyText.Get("Events"), eventList));
            }

            // other emotions
            if (ongoingList.Count == 0)
            {
                output.Add(new Feeling(LazyText.Get("Ongoing (None)")));
            }
            else
            {
                // Orders ongoing feelings by absolute intensity, so -0.8 is listed before 0.5.
                output.Add(Feeling.FromList(LazyText.Get("Ongoing"), ongoingList.OrderByDescending(f => Math.Abs(f.Intensity)).ToList()));
            }

            // empathy
            List<Utility.Tuple<Character, List<Feeling>>> empathyList = new List<Utility.Tuple<Character, List<Feeling>>>();
            // Covers only living known characters. Adults get one feeling per emotion, while other
            // characters get a single summed feeling.
            foreach (Character second in character.KnownCharacterList.Where(c => c.IsAlive()))
            {
                Utility.Tuple<Character, List<Feeling>> secondEmpathyTuple = new Utility.Tuple<Character, List<Feeling>>(second, new List<Feeling>());
                if (second.IsAdult())
                {
                    CharacterEmotion secondEmotion = second.Get<CharacterEmotion>();
                    foreach (
                        InternalEmotion secondEmo in
                            secondEmotion.ActiveEmotionList.Where(m => !m.IsHiddenToAllOther()))
                    {
                        // An emotion that causes empathy but is not empathy-visible to this
                        // character raises the unknown flag instead of adding a line.
                        if (secondEmo.GetEmpathyIntensity(character) != 0)
                        {
                            if (!alsoGetInvisibleToPlayer &&
                                !secondEmo.IsEmpathyVisible(character))
                            {
                                unknownEmotions = true;
                            }
                            else
                            {
                                Feeling f = new Feeling(secondEmo.GetEmpathyIntensity(character), secondEmo.GetEmpathyDescription());
                                secondEmpathyTuple.Item2.Add(f);
                                // Pride is only looked at once the empathy line was added, and it
                                // is folded into that same feeling rather than listed separately.
                                if (secondEmo.GetPrideIntensity(character) != 0)
                                {
                                    if (!alsoGetInvisibleToPlayer &&
                                        !secondEmo.IsPrideVisible(character))
                                    {
                                        unknownEmotions = true;
                                    }
                                    else
                                    {
                                        float extra = secondEmo.GetPrideIntensity(character);
                                        f.Intensity += extra; // pride
                                        // The displayed multiplier is one plus this character's
                                        // share of responsibility, so a share of 0.5 shows as
                                        // ×1.5. Positive pride is labelled Satisfaction, and zero
                                        // or negative pride is labelled Shame.
                                        float prideMultiplier = 1 + secondEmo.GetResponsibilityPortion(character);
                                        f.ModifierList.Add(new SimpleModifierImpact(FeelingModifierOperation.Multiply, prideMultiplier, null,
                                            extra > 0 ? "Satisfaction" : "Shame",
                                            new SimpleImageRef(extra > 0 ? "modifiersatisfaction" : "modifierguilt", extra > 0 ? TraitDom.StandardPositiveColor : TraitDom.StandardNegativeColor),
                                            null));
                                    }
                                }
                                foreach (IFeelingModifier im in secondEmo.GetEmpathyModifierListForDisplay(character))
                                {
                                    f.ModifierList.Add(im);
                                }
                            }
                        }
                    }
                    // Adds only characters with at least one shown feeling, with those feelings
                    // sorted by absolute intensity, largest first.
                    if (secondEmpathyTuple.Item2.Count > 0)
                    {
                        secondEmpathyTuple.Item2.Sort((f1, f2) => (Math.Abs(f1.Intensity) > Math.Abs(f2.Intensity)
                            ? -1
                            : (Math.Abs(f1.Intensity) < Math.Abs(f2.Intensity) ? 1 : 0)));
                        empathyList.Add(secondEmpathyTuple);
                    }
                }
                else
                {
                    // For non-adults, empathy plus pride from all non-hidden emotions is totalled
                    // without checking each emotion's visibility. Visibility is then judged once
                    // on the total, and the entry carries an empty description.
                    float secondTotalEmpathy = second.Get<CharacterEmotion>()
                        .ActiveEmotionList.Where(m => !m.IsHiddenToAllOther())
                        .Sum(m => m.GetEmpathyIntensity(character) + m.GetPrideIntensity(character));
                    if (EmotionDom.RoundToZeroIfSmall(secondTotalEmpathy) != 0)
                    {
                        if (alsoGetInvisibleToPlayer ||
                            EmotionDom.IsVisibleToPlayer(character, secondTotalEmpathy))
                        {
                            empathyList.Add(new Utility.Tuple<Character, List<Feeling>>(second,
                                new List<Feeling> {new Feeling(secondTotalEmpathy, LazyText.Get())}));
                        }
                        else
                        {
                            unknownEmotions = true;
                        }
                    }
                }
            }

            // Orders characters by the absolute sum of their feelings, largest first, so a net
            // -0.9 ranks above a net 0.4.
            empathyList.Sort((t1, t2) =>
            {
                float t1Total = Math.Abs(t1.Item2.Sum(f => f.Intensity));
                float t2Total = Math.Abs(t2.Item2.Sum(f => f.Intensity));
                if (t1Total > t2Total)
                {
                    return -1;
                }
                if (t1Total < t2Total)
                {
                    return 1;
                }
                return 0;
            });
            if (empathyList.Count > 0)
            {
                List<Feeling> sEmpathyList = new List<Feeling>();
                foreach (Utility.Tuple<Character, List<Feeling>> tuple in empathyList)
                {
                    LazyText desc = LazyText.Get(tuple.Item1);
                    // " is Happy" is chosen when the feeling sum and this character's approval
                    // towards them share a sign, with zero counting as positive for both. For
                    // example, approval -10 with a sum of -0.3 gives " is Happy", and approval 0
                    // with a sum of -0.3 gives " is Miserable".
                    if (tuple.Item2.Sum(e => e.Intensity) >= 0)
                    {
                        desc.Append(RelationshipsDom.GetApprovalTowards(character, tuple.Item1) >= 0 ? " is Happy" : " is Miserable");
                    }
                    else
                    {
                        desc.Append(RelationshipsDom.GetApprovalTowards(character, tuple.Item1) < 0 ? " is Happy" : " is Miserable");
                    }
                    // Non-adult entries hold exactly one feeling from the summing branch, so
                    // taking element 0 shows their whole total.
                    if (tuple.Item1.IsAdult())
                    {
                        sEmpathyList.Add(Feeling.FromList(desc, tuple.Item2));
                    }
                    else
                    {
                        sEmpathyList.Add(new Feeling(tuple.Item2[0].Intensity, desc));
                    }
                }
                output.Add(Feeling.FromList(LazyText.Get("Empathy"), sEmpathyList));
            }
            else
            {
                output.Add(new Feeling(LazyText.Get("Empathy (None)")));
            }

            // other stuff
            if (unknownEmotions &&
                character != Game.PlayerCharacter)
            {
                output.Add(new Feeling(LazyText.Get("Unknown")));
            }
            return output;
        }

        /// <summary>
        /// Returns 0 unless the character was alive when the root update occurred. Otherwise it
        /// collects every emotion resulting from the update tree, except those tied to
        /// exceptUpdate, and sums the initial intensities belonging to this character. The player
        /// character sees all of them; anyone else sees only emotions from visible updates with
        /// non-zero intensity.
        /// </summary>
        internal float SumVisibleEmotionIntensity(Character effectedCharacter, EventUpdate rootUpdate, EventUpdate exceptUpdate)
        {
            float sum = 0;
            if (PersonalDom.WasAliveAtTime(effectedCharacter, rootUpdate.TimeOccurred))
            {
                ScratchEmotionList.Clear();
                rootUpdate.PopulateResultingEmotionsOfTree(ScratchEmotionList, exceptUpdate);
                for (int i = 0; i < ScratchEmotionList.Count; i++)
                {
                    EventEmotion bEmotion = ScratchEmotionList[i];
                    if (bEmotion.EffectedCharacter != effectedCharacter)
                    {
                        continue;
                    }
                    if (effectedCharacter == Game.PlayerCharacter ||
                        (VisibilityDom.IsVisible(bEmotion.Update) &&
                         bEmotion.InitialIntensity != 0))
                    {
                        sum += bEmotion.InitialIntensity;
                    }
                }
                ScratchEmotionList.Clear();
            }
            return sum;
        }

        /// <summary>
        /// Uses the same alive check, tree walk and visibility filter as
        /// SumVisibleEmotionIntensity, but returns one feeling per emotion instead of a total, in
        /// the order the tree walk produced.
        /// </summary>
        public List<Feeling> GetInitialVisibleEmotions(EventUpdate rootUpdate, Character effectedCharacter, EventUpdate exceptUpdate)
        {
            List<Feeling> feelingList = new List<Feeling>();
            if (PersonalDom.WasAliveAtTime(effectedCharacter, rootUpdate.TimeOccurred))
            {
                ScratchEmotionList.Clear();
                rootUpdate.PopulateResultingEmotionsOfTree(ScratchEmotionList, exceptUpdate);
                for (int i = 0; i < ScratchEmotionList.Count; i++)
                {
                    EventEmotion bEmotion = ScratchEmotionList[i];
                    if (bEmotion.EffectedCharacter != effectedCharacter)
                    {
                        continue;
                    }
                    if (effectedCharacter == Game.PlayerCharacter ||
                        (VisibilityDom.IsVisible(bEmotion.Update) &&
                         bEmotion.InitialIntensity != 0))
                    {
                        feelingList.Add(new Feeling(bEmotion.InitialIntensity, bEmotion.GetDescription(), bEmotion.ModifierImpactList, null));
                    }
                }
                ScratchEmotionList.Clear();
            }
            return feelingList;
        }

        /// <summary>
        /// Always includes invisible emotions, so the dump shows everything the character's lists
        /// hold.
        /// </summary>
        public string DumpEmotionListHierarchical(Character character)
        {
            StringBuilder dumpString = new StringBuilder();
            DumpFeelingList(dumpString, GetEmotionListHierarchical(character, true));
            return dumpString.ToString();
        }

        /// <summary>
        /// Writes each feeling on a new line, indented two extra spaces per nesting level, with its
        /// intensity in "n3" format. For example, 0.5 at depth 1 becomes two spaces then "0.500
        /// Events", followed by that feeling's children at depth 2.
        /// </summary>
        internal static void DumpFeelingList(StringBuilder dumpString, IList<Feeling> feelingList, int indent = 0)
        {
            foreach (Feeling f in feelingList)
            {
                dumpString.Append(Environment.NewLine);
                for (int i = 0; i < indent; i++)
                {
                    dumpString.Append(' ');
                }
                dumpString.Append(f.Intensity.ToString("n3") + "  " + f.Description);
                if (f.ChildFeelingList != null)
                {
                    DumpFeelingList(dumpString, f.ChildFeelingList, indent + 2);
                }
            }
        }
    }
}
