/*
 * Loads approval and contact constants once per process. On Awake it registers static opinion
 * sources, three map modes and a character panel. Each static opinion is kept in a full list and
 * in one of two partitions, pre-tick updated or trigger changed. Pair queries read the
 * relationship from a character to a target. They return fixed values when a character is asked
 * about itself, and zero or the lowest contact when no relationship exists. Recalculate helpers
 * fan out to one pair, to a character's outgoing or incoming relationships, or to every living
 * house member. An exhaustive integrity check verifies that reverse lists match and that opinions
 * are consistent.
 */
namespace Telmetra.StarDynasties.Engine
{
    using Telmetra.StarDynasties.Engine.Diagnostics;
    using Telmetra.StarDynasties.Engine.DomainComponentModel;
    using Telmetra.StarDynasties.Engine.Memory.Collections;
    using Telmetra.StarDynasties.Engine.Persistence;
    using Telmetra.StarDynasties.Engine.Relationships.Contact;
    using Telmetra.StarDynasties.Engine.Simulation.Core;
    using Telmetra.StarDynasties.Engine.Simulation.Emotion;
    using Telmetra.StarDynasties.Engine.Simulation.Relationships;
    using Telmetra.StarDynasties.Engine.Simulation.Relationships.MapModes;
    using Telmetra.StarDynasties.Engine.Simulation.Relationships.Negotiation;
    using Telmetra.StarDynasties.Engine.Simulation.Traits;
    using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class RelationshipsDom : Domain
    {
        private EmotionDom Emotion;
        // The amount of approval gained with a change in trait similarity of 100%
        internal static readonly float TraitSimilarityApproval;
        // The Mult. 1000 people: the amount of approval per 1000 people PER YEAR at 100% happiness
        private static readonly float HappinessBonus;
        /// How much weaker relationships are one he chain gets longer by 1 - e.g. siblings -> cousins becomes significantly weaker whereas cousins -> cousins's child only becomes slightly weaker
        private static readonly float ContactMultiplierPerStepDistance;
        /// The multilply factor corresponding to the number of steps to the target - includes factor '1' for no distance
        private static readonly float[] StepDistanceContactMultiplier;
        /// <summary>
        /// Set in Awake and registered as a trigger-changed static opinion, not a pre-tick updated
        /// one.
        /// </summary>
        private GeneticApprovalManager GeneticApprovalManager;

        /// <summary>
        /// Every opinion passed to AddStaticOpinion goes into exactly one of these two lists,
        /// chosen by its isPreTickUpdated flag, and also into _StaticOpinionList.
        /// </summary>
        private PooledEnumeratorList<IStaticOpinion> _TriggerChangedStaticOpinionList = new PooledEnumeratorList<IStaticOpinion>();
        private PooledEnumeratorList<IStaticOpinion> _PreTickUpdatedStaticOpinionList = new PooledEnumeratorList<IStaticOpinion>();

        /// <summary>
        /// The full list holds every registered opinion regardless of partition, and it is the list
        /// the consistency check walks.
        /// </summary>
        internal IEnumerable<IStaticOpinion> StaticOpinionList => _StaticOpinionList;

        /// <summary>
        /// Returns the field itself, so anything added through this property bypasses
        /// AddStaticOpinion and does not reach the full list.
        /// </summary>
        internal IList<IStaticOpinion> TriggerChangedStaticOpinionList
        {
            get
            {
                return _TriggerChangedStaticOpinionList;
            }
        }
        /// <summary>
        /// Returns the field itself, like TriggerChangedStaticOpinionList, with the same effect on
        /// the full list.
        /// </summary>
        internal IList<IStaticOpinion> PreTickUpdatedStaticOpinionList => _PreTickUpdatedStaticOpinionList;

        private PooledEnumeratorList<IStaticOpinion> _StaticOpinionList = new PooledEnumeratorList<IStaticOpinion>();

        // Factors defining the relationship change

        public HappinessApproval HappinessApproval { get; private set; }
        /// <summary>
        /// This and HurtsOrHelpsUtilityFactor are created in Awake and are null until it runs.
        /// </summary>
        public NonDeltaRelationshipUtilityFactor NonDeltaRelationshipUtilityFactor { get; private set; }
        public HurtsOrHelpsUtilityFactor HurtsOrHelpsUtilityFactor { get; private set; }

        /// <summary>
        /// Wires up opinion sources and map modes when the domain starts. Genetic approval is
        /// registered as trigger changed, while happiness approval is registered as pre-tick
        /// updated.
        /// </summary>
        public override void Awake()
        {
            Emotion = Game.Domains.Get<EmotionDom>();
            // IO - UI
            Game.UIManager.AddEntitySubPanelFactory(typeof(Simulation.Core.Panels.RelationshipsPanel), "Relationships", (e) => e is Character, "people", "Panel.Relationships.Button.Tooltip");

            AddStaticOpinion(GeneticApprovalManager = new GeneticApprovalManager(Game), false);
            HappinessApproval = new HappinessApproval(Game);
            AddStaticOpinion(HappinessApproval, true);
            // MapDom must be retrievable from Game.Domains by the time this domain awakes, since
            // all three map modes are added to it here.
            Game.Domains.Get<MapDom>().AddMapMode(new ApprovalFromRulersMapMode(Game));
            Game.Domains.Get<MapDom>().AddMapMode(new ApprovalFromLeadersMapMode(Game));
            Game.Domains.Get<MapDom>().AddMapMode(new ContactMapMode(Game));
            NonDeltaRelationshipUtilityFactor = new NonDeltaRelationshipUtilityFactor(Game);
            HurtsOrHelpsUtilityFactor = new HurtsOrHelpsUtilityFactor(Game);
        }

        public override void IntegrityCheck(IntegrityReport integrityReport)
        {
            // The checks go over every pair of characters, so they run only in the exhaustive check
            // once a tick, not after every event.
            if (integrityReport.IntegrityLevel >= IntegrityLevel.Exhaustive)
            {
                // Each outgoing relationship must also appear in its target's reverse list. A
                // missing entry is reported, and checking continues with the next relationship.
                foreach (Character character in Game.Galaxy.AllCharacterList)
                {
                    foreach (CharacterRelationship r in character.RelationshipList)
                    {
                        if (!r.TargetCharacter.ReverseRelationshipList.Contains(r))
                        {
                            integrityReport.AddFailure($"{character}'s relationship to {r.TargetCharacter} is not reflected as a reverse relationship for the latter");
                        }
                    }

                    // Comparing the distinct count with the raw count flags a reverse list that
                    // holds the same entry twice. Only one failure is reported per character,
                    // however many duplicates it has.
                    if (character.ReverseRelationshipList.Distinct().Count() != character.ReverseRelationshipList.Count())
                    {
                        integrityReport.AddFailure($"{character} has at least one duplicate reverse relationship");
                    }
                }
                // Unlike the checks above, an inconsistent static opinion throws an exception
                // instead of adding a failure to the report.
                CheckAllStaticOpinionsAreConsistent();
            }
        }

        /// <summary>
        /// For every registered opinion and enabled character, it checks that the general approval
        /// equals the summed intensity of the general feelings. It also checks that, for each other
        /// enabled character the first is aware of, the pairwise approval at the current contact
        /// level equals the single feeling's intensity. The tolerance is 0.0001, and when there are
        /// no feelings the approval must be exactly 0.
        /// </summary>
        internal void CheckAllStaticOpinionsAreConsistent()
        {
            foreach (IStaticOpinion o in _StaticOpinionList)
            {
                foreach (Character toCharacter in Game.Galaxy.CharacterList)
                {
                    if (toCharacter.IsEnabled)
                    {
                        float approval = o.CalculateGeneralApproval(toCharacter);
                        IEnumerable<Feeling> feelings = o.AsGeneralFeelings(toCharacter);
                        // For example, feelings of 0.3 and -0.1 sum to 0.2, so an approval of 0.25
                        // differs by 0.05 and fails, while 0.2 passes. An empty feeling set with
                        // an approval of 0.1 also fails.
                        if (((feelings == null || !feelings.Any()) && approval != 0f) || (feelings != null && Math.Abs(feelings.Sum(f => f.Intensity) - approval) > 0.0001f))
                        {
                            // The values are computed a second time and concatenated into the
                            // exception message.
                            approval = o.CalculateGeneralApproval(toCharacter);
                            feelings = o.AsGeneralFeelings(toCharacter);
                            throw new Exception(approval.ToString() + feelings.ToString());
                        }

                        foreach (Character aboutCharacter in Game.Galaxy.CharacterList)
                        {
                            // Self pairs and pairs the observer is not aware of are skipped, so no
                            // feeling is required for them.
                            if (toCharacter != aboutCharacter && aboutCharacter.IsEnabled && toCharacter.IsAwareOf(aboutCharacter))
                            {
                                approval = o.CalculateApproval(toCharacter, aboutCharacter, GetContactLevelTo(toCharacter, aboutCharacter));
                                Feeling feeling = o.AsFeeling(toCharacter, aboutCharacter);
                                // A null feeling is accepted only when the approval is exactly 0.
                                if ((feeling == null && approval != 0f) || (feeling != null && Math.Abs(feeling.Intensity - approval) > 0.0001f))
                                {
                                    approval = o.CalculateApproval(toCharacter, aboutCharacter, GetContactLevelTo(toCharacter, aboutCharacter));
                                    feeling = o.AsFeeling(toCharacter, aboutCharacter);
                                    throw new Exception(approval.ToString() + feeling.ToString());
                                }
                            }
                        }
                    }
                }
            }
        }

        // Returns all real relationships.  This is the primary way to enumerate over Relationships
        internal IEnumerable<CharacterRelationship> GetRelationships(Character character, IEnumerable<Character> targetCharacters)
        {
            // Evaluated lazily: each target is looked up only when enumerated, in the order of
            // targetCharacters. Results are yielded without a null filter.
            foreach (Character targetCharacter in targetCharacters)
            {
                yield return character.GetRelationship(targetCharacter);
            }
        }

        internal IEnumerable<CharacterRelationship> GetReverseRelationshipsFromLiving(Character character)
        {
            // The Where runs when the result is enumerated, so it reflects the reverse list and
            // enabled flags at that time, not at the call.
            return character.ReverseRelationshipList.Where(r => r.SourceCharacter.IsEnabled);
        }

        /// <summary>
        /// Like the other pair queries below, asking about oneself returns a fixed value before any
        /// lookup. Only the relationship from character to target is read, and a missing one yields
        /// 0.
        /// </summary>
        internal float GetHappinessEmpathyFor(Character character, Character targetCharacter)
        {
            if (character == targetCharacter)
            {
                return 1;
            }

            CharacterRelationship relationship = character.GetRelationship(targetCharacter);
            return relationship == null ? 0f : relationship.GetHappinesEmpathy();
        }

        /// <summary>
        /// Same shape as GetHappinessEmpathyFor, but reads approval empathy from the relationship.
        /// </summary>
        public float GetApprovalEmpathyFor(Character character, Character targetCharacter)
        {
            if (character == targetCharacter)
            {
                return 1;
            }

            CharacterRelationship relationship = character.GetRelationship(targetCharacter);
            return relationship == null ? 0f : relationship.GetApprovalEmpathy();
        }

        /// <summary>
        /// Self counts as 1 and no relationship as 0. Only the conversion of the contact level
        /// differs from GetQuadraticContactTo.
        /// </summary>
        public float GetLinearContactTo(Character character, Character targetCharacter)
        {
            if (character == targetCharacter)
            {
                return 1;
            }

            CharacterRelationship relationship = character.GetRelationship(targetCharacter);
            return relationship == null ? 0f : relationship.GetContactLevel().ToLinear();
        }

        public float GetQuadraticContactTo(Character character, Character targetCharacter)
        {
            if (character == targetCharacter)
            {
                return 1;
            }

            CharacterRelationship relationship = character.GetRelationship(targetCharacter);
            return relationship == null ? 0f : relationship.GetContactLevel().ToQuadratic();
        }

        /// <summary>
        /// The level-valued form of the contact queries: self is Highest and a missing relationship
        /// is Lowest.
        /// </summary>
        public ContactLevel GetContactLevelTo(Character character, Character targetCharacter)
        {
            if (character == targetCharacter)
            {
                return ContactLevel.Highest;
            }

            CharacterRelationship relationship = character.GetRelationship(targetCharacter);
            return relationship == null ? ContactLevel.Lowest : relationship.GetContactLevel();
        }

        /// <summary>
        /// Reads one direction only, so the target's approval of character does not contribute.
        /// </summary>
        public float GetApprovalTowards(Character character, Character targetCharacter)
        {
            if (character == targetCharacter)
            {
                return 1f; // Can't be less than fond of yourself
            }

            CharacterRelationship relationship = character.GetRelationship(targetCharacter);
            return relationship == null ? 0f : relationship.GetApproval();
        }

        // Decayable approval includes Feelings and the approval from the 100% due to trait similarity
        public float GetDecayableApprovalTowards(Character character, Character targetCharacter)
        {
            // Self gives 0 here, whereas the other approval queries give 1.
            if (character == targetCharacter)
            {
                return 0f;
            }

            CharacterRelationship relationship = character.GetRelationship(targetCharacter);
            return relationship == null ? 0f : relationship.GetDecayableApproval();
        }

        /// <summary>
        /// Same as GetApprovalTowards, but reads GetApprovalDirty from the relationship.
        /// </summary>
        public float GetApprovalDirtyTowards(Character character, Character targetCharacter)
        {
            if (character == targetCharacter)
            {
                return 1f; // Can't be less than fond of yourself
            }

            CharacterRelationship relationship = character.GetRelationship(targetCharacter);
            return relationship == null ? 0f : relationship.GetApprovalDirty();
        }

        public float GetAdjApprovalTowards(Character character, Character targetCharacter)
        {
            if (character == targetCharacter)
            {
                return 1f; // Can't be less than fond of yourself
            }

            CharacterRelationship relationship = character.GetRelationship(targetCharacter);
            // The adjustment uses the traits of character, who holds the approval, not those of
            // the target.
            return relationship == null ? 0f : AdjApproval(character, relationship.GetApproval());
        }

        /// <summary>
        /// Scales approval by the holder's traits. Positive values are multiplied by 1.25 if Loyal,
        /// else by 0.8 if Fickle. Negative values are multiplied by 1.25 if Vengeful, else by 0.8
        /// if Forgiving, and 0 is returned unchanged. Loyal is tested before Fickle and Vengeful
        /// before Forgiving, so a character with both keeps the 1.25 factor. For example, 0.4 for a
        /// Loyal character becomes 0.5, and -0.5 for a Forgiving one becomes -0.4.
        /// </summary>
        public float AdjApproval(Character character, float approval)
        {
            EntityTraits traits = character.Get<EntityTraits>();
            // The loyal and stable are more hurt by betrayal from an elder; while the fickle are less
            if (approval > 0)
            {
                if (traits.Is<Loyal>())
                {
                    approval *= 1.25f;
                }
                else if (traits.Is<Fickle>())
                {
                    approval *= .80f;
                }
            }
            else if (approval < 0)
            {
                if (traits.Is<Vengeful>())
                {
                    approval *= 1.25f;
                }
                else if (traits.Is<Forgiving>())
                {
                    approval *= .80f;
                }
            }

            return approval;
        }

        /// <summary>
        /// Adds the approval in both directions, and a missing side contributes 0. Self returns 2,
        /// as two self-approvals of 1. For example, 0.3 one way and -0.5 the other give -0.2.
        /// </summary>
        public float SumMutualApprovals(Character character, Character targetCharacter)
        {
            if (character == targetCharacter)
            {
                return 2f; // Can't be less than fond of yourself
            }

            float approval = 0f;
            CharacterRelationship relationship = character.GetRelationship(targetCharacter);
            if (relationship != null)
            {
                approval += relationship.GetApproval();
            }

            CharacterRelationship reverseRelationship = targetCharacter.GetRelationship(character);
            if (reverseRelationship != null)
            {
                approval += reverseRelationship.GetApproval();
            }

            return approval;
        }

        /// <summary>
        /// Same as SumMutualApprovals, but each side reads its dirty approval.
        /// </summary>
        public float SumMutualApprovalsDirty(Character character, Character targetCharacter)
        {
            if (character == targetCharacter)
            {
                return 2f; // Can't be less than fond of yourself
            }

            float approval = 0f;
            CharacterRelationship relationship = character.GetRelationship(targetCharacter);
            if (relationship != null)
            {
                approval += relationship.GetApprovalDirty();
            }

            CharacterRelationship reverseRelationship = targetCharacter.GetRelationship(character);
            if (reverseRelationship != null)
            {
                approval += reverseRelationship.GetApprovalDirty();
            }

            return approval;
        }

        /// <summary>
        /// Adjusts the summed total with only character's traits, so swapping the arguments can
        /// change the result. For example, 0.3 plus 0.5 is 0.8, which becomes 1.0 if character is
        /// Loyal, whatever the target's traits.
        /// </summary>
        public float AdjSumMutualApprovals(Character character, Character targetCharacter)
        {
            if (character == targetCharacter)
            {
                return 2f; // Can't be less than fond of yourself
            }

            float approval = 0f;
            CharacterRelationship relationship = character.GetRelationship(targetCharacter);
            if (relationship != null)
            {
                approval += relationship.GetApproval();
            }

            CharacterRelationship reverseRelationship = targetCharacter.GetRelationship(character);
            if (reverseRelationship != null)
            {
                approval += reverseRelationship.GetApproval();
            }

            return AdjApproval(character, approval);
        }

        internal void AddStaticOpinion(IStaticOpinion staticOpinion, bool isPreTickUpdated)
        {
            if (isPreTickUpdated)
            {
                _PreTickUpdatedStaticOpinionList.Add(staticOpinion);
            }
            else
            {
                _TriggerChangedStaticOpinionList.Add(staticOpinion);
            }
            // The full list receives every opinion whichever partition was chosen, and it is the
            // list the integrity check iterates.
            _StaticOpinionList.Add(staticOpinion);
        }

        /// <summary>
        /// Pair helpers do nothing when character has no relationship to target.
        /// </summary>
        internal void RecalculateContact(Character character, Character targetCharacter)
        {
            CharacterRelationship relationship = character.GetRelationship(targetCharacter);
            if (relationship != null)
            {
                relationship.RecalculateContact();
            }
        }

        internal void RecalculateApproval(Character character, Character targetCharacter)
        {
            CharacterRelationship relationship = character.GetRelationship(targetCharacter);
            if(relationship != null)
            {
                relationship.RecalculateApproval();
            }
        }

        internal void RecalculateContactAndApproval(Character character, Character targetCharacter)
        {
            CharacterRelationship relationship = character.GetRelationship(targetCharacter);
            if (relationship != null)
            {
                // Contact is refreshed before approval, the same order used by every combined
                // helper below.
                relationship.RecalculateContact();
                relationship.RecalculateApproval();
            }
        }

        internal void RecalculateContactAndApproval(House house)
        {
            // Only living members are processed, and only their outgoing relationships. Incoming
            // ones are handled by RecalculateReverseContactAndApproval.
            IList<Character> members = house.MemberList;
            for (int i = 0; i < members.Count; i++)
            {
                if (members[i].IsAlive())
                {
                    RecalculateContactAndApprovals(members[i]);
                }
            }
        }

        /// <summary>
        /// Dispatches on the runtime type to the typed overloads. An entity that is neither a
        /// Character nor a House is ignored.
        /// </summary>
        internal void RecalculateReverseApprovals(Entity entity)
        {
            if (entity is Character)
            {
                RecalculateReverseApprovals((Character)entity);
            }
            else if (entity is House)
            {
                RecalculateReverseApprovals((House)entity);
            }
        }

        /// <summary>
        /// Covers both directions: every outgoing relationship, plus incoming ones whose source is
        /// alive. The reverse-only helpers filter by IsEnabled instead.
        /// </summary>
        internal void RecalculateAllApprovals(Character character)
        {
            IList<CharacterRelationship> relationshipList = character.RelationshipList;
            // Short enough to test against, don't cache the count
            for (int i = 0; i < relationshipList.Count; i++)
            {
                relationshipList[i].RecalculateApproval();
            }

            relationshipList = character.ReverseRelationshipList;
            // Short enough to test against, don't cache the count
            for (int i = 0; i < relationshipList.Count; i++)
            {
                if (relationshipList[i].SourceCharacter.IsAlive())
                {
                    relationshipList[i].RecalculateApproval();
                }
            }
        }

        /// <summary>
        /// Recalculates outgoing relationships only, with no liveness filter on the targets.
        /// </summary>
        internal void RecalculateApprovals(Character character)
        {
            IList<CharacterRelationship> relationshipList = character.RelationshipList;
            // Short enough to test against, don't cache the count
            for (int i = 0; i < relationshipList.Count; i++)
            {
                relationshipList[i].RecalculateApproval();
            }
        }

        /// <summary>
        /// Recalculates each outgoing relationship's contact and then its approval, one
        /// relationship at a time.
        /// </summary>
        internal void RecalculateContactAndApprovals(Character character)
        {
            IList<CharacterRelationship> relationshipList = character.RelationshipList;
            // Short enough to test against, don't cache the count
            for (int i = 0; i < relationshipList.Count; i++)
            {
                relationshipList[i].RecalculateContact();
                relationshipList[i].RecalculateApproval();
            }
        }

        /// <summary>
        /// Skips incoming relationships whose source character is disabled.
        /// </summary>
        internal void RecalculateReverseApprovals(Character character)
        {
            IList<CharacterRelationship> reverseRelationshipList = character.ReverseRelationshipList;
            // Short enough to test against, don't cache the count
            for (int i = 0; i < reverseRelationshipList.Count; i++)
            {
                if (reverseRelationshipList[i].SourceCharacter.IsEnabled)
                {
                    reverseRelationshipList[i].RecalculateApproval();
                }
            }
        }

        /// <summary>
        /// Recalculates contact and then approval on each incoming relationship from an enabled
        /// source.
        /// </summary>
        internal void RecalculateReverseContactAndApprovals(Character character)
        {
            IList<CharacterRelationship> reverseRelationshipList = character.ReverseRelationshipList;
            // Short enough to test against, don't cache the count
            for (int i = 0; i < reverseRelationshipList.Count; i++)
            {
                if (reverseRelationshipList[i].SourceCharacter.IsEnabled)
                {
                    reverseRelationshipList[i].RecalculateContact();
                    reverseRelationshipList[i].RecalculateApproval();
                }
            }
        }

        /// <summary>
        /// Processes alive members only, and each member's incoming relationships are then filtered
        /// again by whether the source is enabled.
        /// </summary>
        internal void RecalculateReverseApprovals(House house)
        {
            IList<Character> members = house.MemberList;
            for (int i = 0; i < members.Count; i++)
            {
                if (members[i].IsAlive())
                {
                    RecalculateReverseApprovals(members[i]);
                }
            }
        }

        /// <summary>
        /// Uses the same two filters as RecalculateReverseApprovals(House), but recalculates
        /// contact as well as approval.
        /// </summary>
        internal void RecalculateReverseContactAndApproval(House house)
        {
            IList<Character> members = house.MemberList;
            for (int i = 0; i < members.Count; i++)
            {
                if (members[i].IsAlive())
                {
                    RecalculateReverseContactAndApprovals(members[i]);
                }
            }
        }

        /// <summary>
        /// Runs once, before the type is first used. The values are read by name from Parameters
        /// and shared by every instance.
        /// </summary>
        static RelationshipsDom()
        {
            // Approval Factors
            TraitSimilarityApproval = Parameters.GetFloat("Approval.TraitSimilarity");
            // Happiness
            HappinessBonus = Parameters.GetFloat("Approval.HappinessBonus");

            // Contact Distance
            ContactMultiplierPerStepDistance = Parameters.GetFloat("Character.ContactMultiplierPerStepDistance");
            // The table has 314 entries, so step distances 0 through 313 can be looked up.
            StepDistanceContactMultiplier = new float[314];
            for (int i = 0; i < StepDistanceContactMultiplier.Length; i++)
            {
                // Entry i is the per-step multiplier raised to the power i, so entry 0 is 1. With
                // a multiplier of 0.5, the table starts 1, 0.5, 0.25, 0.125.
                StepDistanceContactMultiplier[i] = (float)Math.Pow(ContactMultiplierPerStepDistance, i);
            }
        }
    }
}
