/*
 * Builds a tree of Feeling nodes that explains where a character's opinion comes from, for display
 * or a text dump. For a pair, it gathers static relationship opinions under Personal.
 * Approval-generating opinions recorded on the target are grouped by event update into Honour and
 * Respect. The character's own emotions go under Actions, and emotions of characters they know go
 * under Actions towards. An Unknown node marks anything filtered out as hidden. The
 * general-opinion variant builds only Personal, Honour and Respect. SortFeelingBucket and
 * AddBucketToOverall order and wrap the event buckets for both.
 */
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.Emotion;
using Telmetra.StarDynasties.Engine.OpinionSys;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys {
    using Telmetra.StarDynasties.Engine.Utility;

    internal class OpinionViewManager {
        /// <summary>
        /// These domains are looked up once in the constructor and reused by every call.
        /// </summary>
        private readonly Game Game;
        private readonly RelationshipsDom RelationshipsDom;
        private readonly OpinionDom OpinionDom;
        private readonly VisibilityDom VisibilityDom;

        public OpinionViewManager(Game game) {
            Game = game;
            RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
            OpinionDom = Game.Domains.Get<OpinionDom>();
            VisibilityDom = Game.Domains.Get<VisibilityDom>();
        }

        /// <summary>
        /// Returns an empty list for a dead or unaware character. Otherwise it returns Personal,
        /// Honour, Respect, Actions and Actions towards in that order, each present even when it
        /// has no children, plus a trailing Unknown when anything hidden was skipped.
        /// </summary>
        public List<Feeling> GetOpinionListHierarchical(
            Character character,
            Character targetCharacter,
            bool alsoGetInvisibleToPlayer
        ) {
            // Set whenever a feeling is dropped for visibility, so that the Unknown row is added.
            bool foundInvisible = false;
            float overallIntensity = 0.0f;

            List<Feeling> result = new List<Feeling>();

            // The target's awareness is not checked, only the character's awareness of the target.
            if(!character.IsAlive() || !character.IsAwareOf(targetCharacter)) {
                return result;
            }

            List<Feeling> personalFeelings = new List<Feeling>();

            foreach(IStaticOpinion staticOpinion in RelationshipsDom.StaticOpinionList) {
                Feeling feeling = staticOpinion.AsFeeling(character, targetCharacter);
                if(feeling != null) {
                    // A feeling is kept if its rounded intensity is nonzero, or if it has children
                    // even when its own intensity rounds to zero.
                    if(
                        EmotionDom.RoundToZeroIfSmall(feeling.Intensity) != 0.0f
                        || feeling.ChildFeelingList.Any()
                    ) {
                        // alsoGetInvisibleToPlayer bypasses the visibility test; hidden feelings
                        // are skipped but flag foundInvisible.
                        if(alsoGetInvisibleToPlayer || staticOpinion.IsVisible(character, targetCharacter)) {
                            personalFeelings.Add(feeling);
                            overallIntensity += feeling.Intensity;
                        } else {
                            foundInvisible = true;
                        }
                    }
                }
            }

            // An empty section still gets a childless header node, so the section order stays
            // fixed.
            if(personalFeelings.Count == 0) {
                result.Add(new Feeling(LazyText.Get("Personal")));
            } else {
                result.Add(
                    Feeling.FromList(
                        LazyText.Get("Personal"),
                        personalFeelings,
                        false
                    )
                );
            }

            List<Tuple<EventUpdate, List<Feeling>>> honourBucketList = new List<Tuple<EventUpdate, List<Feeling>>>();
            List<Tuple<EventUpdate, List<Feeling>>> respectBucketList = new List<Tuple<EventUpdate, List<Feeling>>>();

            // Opinions are read from the target's CharacterOpinion, then filtered by whether they
            // generate approval in the observing character.
            CharacterOpinion cOpinion = targetCharacter.Get<CharacterOpinion>();

            if(cOpinion != null) {
                foreach(Opinion opinion in cOpinion.OpinionList) {
                    if(OpinionDom.IsGeneratingApproval(opinion, character)) {
                        if(alsoGetInvisibleToPlayer || VisibilityDom.IsVisible(opinion, character)) {
                            Feeling feeling = new Feeling(
                                OpinionDom.CalculateCurrentIntensity(opinion, character),
                                opinion.GetSummary(false),
                                OpinionDom.GetOpinionTraitImpactList(opinion, character)
                            );

                            overallIntensity += feeling.Intensity;
                            // The feeling is grouped under its event update in the chosen list;
                            // any category other than Honour goes to Respect.
                            feeling.BucketFeelingByUpdate(
                                opinion,
                                opinion.Source.Category == OpinionCategory.Honour
                                  ? honourBucketList
                                  : respectBucketList
                            );
                        } else {
                            foundInvisible = true;
                        }
                    }
                }
            }

            // Buckets are ordered by the size of their summed intensity before AddBucketToOverall
            // wraps them.
            SortFeelingBucket(honourBucketList);
            SortFeelingBucket(respectBucketList);

            AddBucketToOverall(result, honourBucketList, "Honour");
            AddBucketToOverall(result, respectBucketList, "Respect");

            // noSourceFeelingList is passed to the bucketing call so it can receive feelings kept
            // out of the update buckets; those feelings are appended after the bucketed ones.
            List<Tuple<EventUpdate, List<Feeling>>> emotionBucketList = new List<Tuple<EventUpdate, List<Feeling>>>();
            List<Feeling> noSourceFeelingList = new List<Feeling>();
            foreach(InternalEmotion emotion in character.Get<CharacterEmotion>().AllEmotions) {
                // Emotions whose approval toward the pair is exactly zero are skipped without
                // touching foundInvisible.
                if(emotion.GetApproval(character, targetCharacter) == 0.0f) continue;
                if(alsoGetInvisibleToPlayer || emotion.IsApprovalVisible(character, targetCharacter)) {
                    Feeling feeling = new Feeling(
                        emotion.GetApproval(targetCharacter),
                        emotion.GetApprovalDescription(targetCharacter),
                        emotion.ModifierImpactList
                    );

                    overallIntensity += feeling.Intensity;
                    feeling.BucketFeelingByUpdate(
                        emotion,
                        emotionBucketList,
                        noSourceFeelingList
                    );
                } else {
                    foundInvisible = true;
                }
            }

            // Newest update first. List.Sort is not stable, so updates with equal times may come
            // out in any order.
            emotionBucketList.Sort((t1, t2) => {
                if(t1.Item1.TimeOccurred.IsLaterThan(t2.Item1.TimeOccurred)) return -1;
                if(t2.Item1.TimeOccurred.IsLaterThan(t1.Item1.TimeOccurred)) return 1;
                return 0;
            });
            List<Feeling> emotionList = new List<Feeling>();
            foreach(Tuple<EventUpdate, List<Feeling>> tuple in emotionBucketList) {
                // A bucket holding one feeling is added directly instead of under a summary
                // header.
                if(tuple.Item2.Count == 1) {
                    emotionList.Add(tuple.Item2[0]);
                } else {
                    emotionList.Add(Feeling.FromList(
                        tuple.Item1.GetShortSummary(false),
                        tuple.Item2,
                        true)
                    );
                }
            }

            // Unsourced feelings follow the sourced ones, largest magnitude first; for example
            // -0.4 comes before 0.3.
            List<Feeling> fullEmotionList = emotionList.Concat(
                noSourceFeelingList.OrderByDescending(f => Math.Abs(f.Intensity))
            ).ToList();

            if(fullEmotionList.Count == 0) {
                result.Add(new Feeling(LazyText.Get("Actions")));
            } else {
                result.Add(
                    Feeling.FromList(
                        LazyText.Get("Actions"),
                        fullEmotionList,
                        false
                    )
                );
            }

            // Caring about things regarding who performed the action
            List<Tuple<Character, List<Feeling>>> childListList = new List<Tuple<Character, List<Feeling>>>();
            // Each known character's emotions are checked, except those hidden to all others;
            // characters without a CharacterEmotion are skipped.
            foreach(Character cFromBucket in character.KnownCharacterList) {
                CharacterEmotion cEmotion = cFromBucket.Get<CharacterEmotion>();
                if(cEmotion == null) continue;

                Tuple<Character, List<Feeling>> foundTuple = new Tuple<Character, List<Feeling>>(cFromBucket, new List<Feeling>());
                foreach(InternalEmotion emotion in cEmotion.AllEmotions.Where(m => !m.IsHiddenToAllOther())) {
                    if(emotion.GetApproval(character, targetCharacter) == 0.0f) continue;
                    if(alsoGetInvisibleToPlayer || emotion.IsApprovalVisible(character, targetCharacter)) {
                        float intensity = emotion.GetApproval(character, targetCharacter);
                        overallIntensity += intensity;
                        foundTuple.Item2.Add(new Feeling(
                            intensity,
                            emotion.GetEmpathyApprovalDescription(character, targetCharacter)
                        ));
                    } else {
                        foundInvisible = true;
                    }
                }
                // Only characters with at least one kept feeling get a node.
                if(foundTuple.Item2.Count > 0) {
                    // Putting the child feelings in order of highest impact to lowest
                    foundTuple.Item2.Sort((f1, f2) => {
                        if(Math.Abs(f1.Intensity) > Math.Abs(f2.Intensity)) return -1;
                        if(Math.Abs(f1.Intensity) < Math.Abs(f2.Intensity)) return 1;
                        return 0;
                    });

                    childListList.Add(foundTuple);
                }
            }

            // Putting the child feelings in descending order of sum total impact
            childListList.Sort((t1, t2) => {
                // The absolute value of the sum is used, so opposing feelings cancel: +0.5 and
                // -0.4 total 0.1 and rank below a single 0.2.
                float t1Sum = Math.Abs(t1.Item2.Sum(f => f.Intensity));
                float t2Sum = Math.Abs(t2.Item2.Sum(f => f.Intensity));
                if(t1Sum > t2Sum) return -1;
                if(t1Sum < t2Sum) return 1;
                return 0;
            });
            
            if(childListList.Count > 0) {
                List<Feeling> feelingList = new List<Feeling>();
                foreach(Tuple<Character, List<Feeling>> tuple in childListList) {
                    feelingList.Add(
                        Feeling.FromList(
                            LazyText.Get(tuple.Item1),
                            tuple.Item2,
                            false
                        )
                    );
                }

                result.Add(Feeling.FromList(
                    LazyText.Get("Actions towards"),
                    feelingList,
                    false
                ));
            } else {
                result.Add(new Feeling(
                    LazyText.Get("Actions towards")
                ));
            }

            // One Unknown node is added, however many items were hidden.
            if(foundInvisible) {
                result.Add(
                    new Feeling(LazyText.Get("Unknown"))
                );
            }

            return result;
        }

        /// <summary>
        /// Returns an empty list for a dead or non-adult character. There is no visibility
        /// filtering here and no Actions sections, and the opinions come from the character's own
        /// CharacterOpinion.
        /// </summary>
        public List<Feeling> GetGeneralOpinionListHierarchical(
            Character character
        ) {
            List<Feeling> result = new List<Feeling>();

            if(!character.IsAlive() || !character.IsAdult()) {
                return result;
            }

            // Each static opinion may yield several general feelings, filtered by the same
            // nonzero-or-has-children rule as the pair version.
            List<Feeling> personalFeelings = RelationshipsDom.StaticOpinionList.SelectMany(
                o => o.AsGeneralFeelings(character).Where(
                    f => EmotionDom.RoundToZeroIfSmall(f.Intensity) != 0.0f || f.ChildFeelingList.Any()
                )
            ).ToList();

            if(personalFeelings.Count == 0) {
                result.Add(new Feeling((LazyText.Get("Personal"))));
            } else {
                result.Add(Feeling.FromList(
                    (LazyText.Get("Personal")),
                    personalFeelings,
                    false
                ));
            }

            List<Tuple<EventUpdate, List<Feeling>>> honourBucketList = new List<Tuple<EventUpdate, List<Feeling>>>();
            List<Tuple<EventUpdate, List<Feeling>>> respectBucketList = new List<Tuple<EventUpdate, List<Feeling>>>();

            CharacterOpinion cOpinion = character.Get<CharacterOpinion>();

            if(cOpinion != null) {
                foreach(Opinion opinion in cOpinion.OpinionList) {
                    if(OpinionDom.IsGeneratingGeneralApproval(opinion)) {
                        Feeling feeling = new Feeling(
                            OpinionDom.CalculateCurrentIntensity(opinion),
                            opinion.GetSummary(false)
                        );

                        feeling.BucketFeelingByUpdate(
                            opinion,
                            (opinion.Source.Category == OpinionCategory.Honour) ? honourBucketList : respectBucketList
                        );
                    }
                }
            }

            SortFeelingBucket(honourBucketList);
            SortFeelingBucket(respectBucketList);

            AddBucketToOverall(result, honourBucketList, "Honour");
            AddBucketToOverall(result, respectBucketList, "Respect");

            return result;
        }

        /// <summary>
        /// The dump always includes feelings hidden from the player and writes the tree starting at
        /// depth 0.
        /// </summary>
        public String DumpOpinionListHierarchical(
            Character character,
            Character targetCharacter
        ) {
            List<Feeling> feelingList = GetOpinionListHierarchical(character, targetCharacter, true);

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            Simulation.Emotion.EmotionViewManager.DumpFeelingList(sb, feelingList, 0);
            return sb.ToString();
        }

        private void SortFeelingBucket(List<Tuple<EventUpdate, List<Feeling>>> feelingBucketList) {
            // Example: a bucket summing -0.6 sorts before one summing +0.5, because only magnitude
            // counts.
            feelingBucketList.Sort((Tuple<EventUpdate, List<Feeling>> t1, Tuple<EventUpdate, List<Feeling>> t2) => {
                // Larger total absolute value first
                float t1TotalValue = Math.Abs(t1.Item2.Sum(f => f.Intensity));
                float t2TotalValue = Math.Abs(t2.Item2.Sum(f => f.Intensity));

                if(t1TotalValue > t2TotalValue) return -1;
                if(t1TotalValue < t2TotalValue) return 1;
                return 0;
            });
        }

        private void AddBucketToOverall(
            List<Feeling> overallFeelingList,
            List<Tuple<EventUpdate, List<Feeling>>> honorBucketList,
            string bucketName
        ) {
            List<Feeling> honorList = new List<Feeling>();
            foreach(Tuple<EventUpdate, List<Feeling>> t in honorBucketList) {
                // Each bucket is sorted in place by signed intensity, descending, so positives
                // come first: 0.3, -0.1, -0.5.
                t.Item2.Sort((Feeling f1, Feeling f2) => {
                    if(f1.Intensity > f2.Intensity) return -1;
                    if(f1.Intensity < f2.Intensity) return 1;
                    return 0;
                });

                honorList.Add(Feeling.FromList(
                    t.Item1.GetSummary(false),
                    t.Item2,
                    true
                ));
            }

            // With no buckets, the section still appears as a childless header named bucketName.
            if(honorList.Count == 0) {
                overallFeelingList.Add(new Feeling(LazyText.Get(bucketName)));
            } else {
                Feeling honorFeeling = Feeling.FromList(
                    LazyText.Get(bucketName),
                    honorList,
                    false
                );
                overallFeelingList.Add(honorFeeling);
            }
        }
    }
}
