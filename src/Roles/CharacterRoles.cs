/*
 * Keeps each character's per-role skill levels and the bonuses applied to them, grows those levels
 * over time, and announces changes through a pooled skills-changed event. On creation the levels
 * are seeded by replaying every tick since birth. After that, PreTickEvent grows them each tick,
 * scaled by happiness, by character and house flag effects and by the house's technology score.
 * Base levels live in a persisted list indexed by HouseRole value, and bonus-adjusted levels are
 * computed when read. PostTickEvent refreshes the character's approval of its house head.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Emotion;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.Roles.Creator;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using TimeDom = Telmetra.StarDynasties.Engine.TimeDom;

namespace Telmetra.StarDynasties.Engine.Roles
{
    [AttachOnCreate(typeof(Character), false)]
    [DetachOnDisable(false)]
    [Before(typeof(CharacterEmotion))]
    [Before(typeof(CharacterAssignment))]
    internal class CharacterRoles : EntityEvent<CharacterSkillsChangedEventArgs>, IPersistable, IPostTickEventHandler, ISimulationTriggerHandler, IIdentifiesIfEnabled, IPreTickEventHandler,
        IDebugActionFactory, IEntityEventSubscriber<CharacterHouseChangedEventArgs>
    {
        internal static readonly float MinSkillAptitude = Parameters.GetFloat("Skills.MinSkillAptitude");
        internal static readonly float MaxSkillAptitude = Parameters.GetFloat("Skills.MaxSkillAptitude");
        /// <summary>
        /// Upper clamp for both stored base levels and bonus-adjusted levels; the lower clamp is 0.
        /// </summary>
        public static readonly float MaxSkillLevel = 99f;
        private static readonly float SkillIncreaseRate_Creation = Parameters.GetFloat("Skills.SkillIncreaseRate_Creation");
        private static readonly float SkillIncreaseRate_Aristocratic_Child = Parameters.GetFloat("Skills.SkillIncreaseRate_Aristocratic_Child");
        private static readonly float SkillIncreaseRate_Aristocratic_Adult = Parameters.GetFloat("Skills.SkillIncreaseRate_Aristocratic_Adult");
        private static readonly float SkillIncreaseRate_Ruling_Child = Parameters.GetFloat("Skills.SkillIncreaseRate_Ruling_Child");
        private static readonly float SkillIncreaseRate_Ruling_Unused = Parameters.GetFloat("Skills.SkillIncreaseRate_Ruling_Unused");
        private static readonly float SkillIncreaseRate_Ruling_InRole = Parameters.GetFloat("Skills.SkillIncreaseRate_Ruling_InRole");
        private static readonly float SkillIncreaseRate_Ruling_Council = Parameters.GetFloat("Skills.SkillIncreaseRate_Ruling_Council");
        private static readonly float SkillIncreaseRate_Ruling_Head = Parameters.GetFloat("Skills.SkillIncreaseRate_Ruling_Head");
        private static readonly float SkillIncreaseRate_Leading_Child = Parameters.GetFloat("Skills.SkillIncreaseRate_Leading_Child");
        private static readonly float SkillIncreaseRate_Leading_Unused = Parameters.GetFloat("Skills.SkillIncreaseRate_Leading_Unused");
        private static readonly float SkillIncreaseRate_Leading_InRole = Parameters.GetFloat("Skills.SkillIncreaseRate_Leading_InRole");
        private static readonly float SkillIncreaseRate_Leading_Council = Parameters.GetFloat("Skills.SkillIncreaseRate_Leading_Council");
        private static readonly float SkillIncreaseRate_Leading_Head = Parameters.GetFloat("Skills.SkillIncreaseRate_Leading_Head");

        // Start and end of the skill level range reached on coming of age, by skill rank
        private static readonly float[][] TargetComingOfAgeSkillLevels = new float[][] {
            new[] { 4f, 8f },
            new[] { 8f, 16f },
            new[] { 8f, 16f },
            new[] { 12f, 24f },
            new[] { 12f, 24f },
            new[] { 16f, 32f }
        };

        /// <summary>
        /// Per-tick base gain for every role while the character is the current head, before
        /// halving, happiness and modifiers.
        /// </summary>
        private const float SkillIncreasePreTick_CurrentHead = 0.5f;
        /// <summary>
        /// Per-tick base gain for the single skill tied to the current assignment.
        /// </summary>
        private const float SkillIncreasePreTick_Assignee = 1f;
        /// <summary>
        /// Happiness of -1 maps to this multiplier and happiness of 1 maps to the Max value below,
        /// so neutral happiness gives 1.
        /// </summary>
        private const float HappinessPreTickMultiplier_Min = 0.5f;
        private const float HappinessPreTickMultiplier_Max = 1.5f;
        // This halves the skill increase above 75
        private const float SkillIncreaseHalvedAfter = 75f;

        private RolesDom RolesDom;
        private RelationshipsDom RelationshipsDom;
        /// <summary>
        /// Active bonuses read by GetSkillLevel and GetModifiers; only the entries that implement
        /// IPersistable survive a save, through SkillBonusPersistence.
        /// </summary>
        private List<ISkillBonus> SkillBonusList;
        /// <summary>
        /// One base level per HouseRole enum value, indexed by (int)role; OnCreate fills it, so it
        /// is never empty after creation.
        /// </summary>
        [PersistableField] private PersistableList<float> SkillLevelList = new PersistableList<float>();
        CharacterAssignment CharacterAssignment;
        CharacterEmotion CharacterEmotion;

        [PersistableProperty] public float ApprovalToCouncilMemberLastTick { get; private set; }
        /// <summary>
        /// Set each post-tick by UpdateUpwardApprovals; 0 when the house has no head.
        /// </summary>
        [PersistableProperty] public float ApprovalToHeadLastTick { get; private set; }
        /// <summary>
        /// Cached from the character's house and replaced on house change; when null,
        /// SetBaseSkillLevelInternal skips the technology multiplier.
        /// </summary>
        HouseAreaScores HouseAreaScores;

        [PersistableProperty] public Character LastHeadToAcceptChangingMyRole { get; private set; }
        [PersistableProperty] public int LastHeadToAcceptChangingMyRole_Tick { get; private set; }
        /// <summary>
        /// Set together with its tick by CharacterFiredMeFromCouncil; OnDisable clears the
        /// character but leaves the tick.
        /// </summary>
        [PersistableProperty] public Character LastCharacterToFireMeFromCouncil { get; private set; }
        [PersistableProperty] public int LastCharacterToFireMeFromCouncil_Tick { get; private set; }

        /// <summary>
        /// Saves only the persistable bonuses. Loading replaces the whole list, and OnAttach keeps
        /// a list that is already set.
        /// </summary>
        [PersistableProperty]
        private IEnumerable<IPersistable> SkillBonusPersistence
        {
            get { return this.SkillBonusList.Where(b => b is IPersistable).Cast<IPersistable>(); }
            set
            {
                // Each loaded object is cast to ISkillBonus, so an object that does not implement
                // it throws InvalidCastException here.
                this.SkillBonusList = new List<ISkillBonus>(value.Cast<ISkillBonus>());
            }
        }

        private Character Character
        {
            // Null when the owning entity is not a Character.
            get { return Entity as Character; }
        }

        public override void OnAttach()
        {
            this.RolesDom = Game.Domains.Get<RolesDom>();
            this.RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
            // Only creates an empty list when none was loaded, so restored bonuses are kept.
            if (this.SkillBonusList == null)
                this.SkillBonusList = new List<ISkillBonus>();
        }

        /// <summary>
        /// Seeds levels from nothing: child growth without modifiers for each childhood tick, then
        /// adult growth only on the leading skill. A birth date at or after the current tick gives
        /// a total of 0 or less, and the levels stay 0.
        /// </summary>
        public override void OnCreate()
        {
            // Initialize the skill level list
            for (int i = 0; i < System.Enum.GetValues(typeof(HouseRole)).Length; i++)
                this.SkillLevelList.Add(0);

            // Fast-forward them to their current age
            var totalTicks = Game.Galaxy.CurrentTime.Tick - Character.BirthDate.Tick;
            // Each loop index stands for the character's age in ticks, so the first
            // YearsToTicks(AdultAge) iterations are childhood.
            for (int tick = 0; tick < totalTicks; tick++)
            {
                if (tick < TimeDom.YearsToTicks(PersonalDom.AdultAge))
                {
                    // Flag and house modifiers are skipped during seeding; SkillIncreaseWhenChild
                    // never applies the technology multiplier.
                    SkillIncreaseWhenChild(applyModifiers: false);
                    continue;
                }

                // First find top skill
                float topSkillLevel = float.MinValue;
                // The comparison is strict, so on a tie the lowest role index counts as top.
                // Because only that skill grows afterwards, it stays top for the rest of the
                // replay.
                int topSkillIndex = 0;
                for (int i = 0; i < this.SkillLevelList.Count; i++)
                {
                    if (this.SkillLevelList[i] > topSkillLevel)
                    {
                        topSkillLevel = this.SkillLevelList[i];
                        topSkillIndex = i;
                    }
                }

                // Halve increase after threshold
                this.SkillLevelList[topSkillIndex] += this.SkillLevelList[topSkillIndex] >= SkillIncreaseHalvedAfter
                    ? 0.375f
                    : 0.75f;
            }
        }

        public override void OnStart()
        {
            // Cached for PreTickEvent, which reads CharacterAssignment.CurrentAssignment on every
            // tick where the character is not the current head.
            CharacterAssignment = Character.Get<CharacterAssignment>();
            CharacterEmotion = Character.Get<CharacterEmotion>();
            
            // Keeps HouseAreaScores in step with later house changes; the lines below set the
            // starting value.
            Character.Get<CharacterHouseChangedEvent>().SubscribeSafe(this);
            if (Character.House != null)
                HouseAreaScores = Character.House.Get<HouseAreaScores>();
        }

        public override void OnDisable()
        {
            // Drops the character references so a disabled component does not keep them; the
            // matching tick values stay.
            LastHeadToAcceptChangingMyRole = null;
            LastCharacterToFireMeFromCouncil = null;
        }

        public void PostTickEvent()
        {
            // Runs after each tick, so approval reflects that tick's relationships.
            this.UpdateUpwardApprovals();
        }

        #region Ticks

        /// <summary>
        /// Increases skills every tick. Children grow all their skills, the current head grows every role skill,
        /// and a character with an assignment grows the skill related to that assignment.
        /// Above a threshold the increase is halved; happiness and skill bonuses affect the amount.
        /// </summary>
        public void PreTickEvent()
        {
            // Not exclusive with the branches below: a child who is current head or has an
            // assignment also gains that growth in the same tick.
            if (!Character.IsAdult())
            {
                SkillIncreaseWhenChild(true);
            }

            // The current head grows every role, and the assignment branch is then skipped even if
            // an assignment exists.
            if (Character.IsCurrent())
            {
                var roles = RolesDom.GetRoles();
                for (int i = 0; i < roles.Count; i++)
                {
                    var skillLevel = this.GetBaseSkillLevel(roles[i]);

                    // Example: a head skill of 80 gives 0.5 halved to 0.25; neutral happiness
                    // keeps 0.25; a +20% flag bonus makes 0.3; a technology score of 100 then
                    // gives 0.3 × 1.1 = 0.33.
                    var increase = SkillIncreasePreTick_CurrentHead;
                    if (skillLevel >= SkillIncreaseHalvedAfter)
                    {
                        increase *= 0.5f;
                    }
                    increase *= GetHappinessMultiplierLastTick();
                    increase = GetModifiedSkillIncrease(increase, roles[i]);

                    // Passing true applies the house technology multiplier to this increase.
                    this.SetBaseSkillLevelInternal(roles[i], skillLevel + increase, true);
                }
                // One general event covers all roles instead of one event per role.
                using (var eventArgs = CharacterSkillsChangedEventArgs.Get(Character))
                {
                    Publish(eventArgs);
                }
            }
            else if (CharacterAssignment.CurrentAssignment != null)
            {
                // Only the assignment's related skill grows, and the event below names that role.
                var skillLevel = this.GetBaseSkillLevel(CharacterAssignment.CurrentAssignment.RelatedSkill);

                var increase = SkillIncreasePreTick_Assignee;
                if (skillLevel >= SkillIncreaseHalvedAfter)
                {
                    increase *= 0.5f;
                }
                increase *= GetHappinessMultiplierLastTick();
                increase = GetModifiedSkillIncrease(increase, CharacterAssignment.CurrentAssignment.RelatedSkill);
                this.SetBaseSkillLevelInternal(CharacterAssignment.CurrentAssignment.RelatedSkill, skillLevel + increase, true);
                using (var eventArgs = CharacterSkillsChangedEventArgs.Get(Character, CharacterAssignment.CurrentAssignment.RelatedSkill))
                {
                    Publish(eventArgs);
                }
            }
        }

        void IEntityEventSubscriber<CharacterHouseChangedEventArgs>.HandleEvent(Entity entity, CharacterHouseChangedEventArgs eventArgs)
        {
            // Without a house, the technology multiplier stops applying.
            if (eventArgs.NewHouse == null)
            {
                HouseAreaScores = null;
            }
            else
            {
                HouseAreaScores = eventArgs.NewHouse.Get<HouseAreaScores>();
            }
        }
        #endregion

        /// <summary>
        /// Swaps the top skill level with the desired primary skill, so that the player character's best skill is the chosen one.
        /// </summary>
        public void ResetPlayer(HouseRole primarySkill)
        {
            // Find top skill
            float topSkillLevel = float.MinValue;
            // A strict comparison, so ties pick the lowest role index. The swap keeps the same set
            // of values, publishes no event, and leaves the level unchanged when primarySkill
            // already holds the top.
            int topSkillIndex = 0;
            for (int i = 0; i < this.SkillLevelList.Count; i++)
            {
                if (this.SkillLevelList[i] > topSkillLevel)
                {
                    topSkillLevel = this.SkillLevelList[i];
                    topSkillIndex = i;
                }
            }
            // Switch indexes with our desired primary skill
            if (topSkillIndex != (int)primarySkill)
            {
                // Example: levels [10, 30, 20] with primarySkill at index 2 become [10, 20, 30].
                this.SkillLevelList[topSkillIndex] = this.SkillLevelList[(int)primarySkill];
                this.SkillLevelList[(int)primarySkill] = topSkillLevel;
            }
        }

        /// <summary>
        /// Returns a multiplier for skill increase rate. Based on a linear map from happiness in [-1, 1] to [0.5, 1.5].
        /// </summary>
        public float GetHappinessMultiplierLastTick()
        {
            // Fetched lazily, so this works before OnStart has cached the component.
            if (CharacterEmotion == null)
            {
                CharacterEmotion = Character.Get<CharacterEmotion>();
            }

            if (CharacterEmotion == null)
            {
                // Neutral multiplier when the character has no emotion component.
                return 1f;
            }

            var happinessMultiplier = ExtraMath.LinearMap(CharacterEmotion.LastTickHappiness, -1f, 1f, HappinessPreTickMultiplier_Min, HappinessPreTickMultiplier_Max);
            return happinessMultiplier;
        }

        /// <summary>
        /// Grows all skills by rank: the skill at sorted position i draws a per-tick gain from row
        /// i of TargetComingOfAgeSkillLevels, so the loop relies on there being no more roles than
        /// the table's six rows.
        /// </summary>
        private void SkillIncreaseWhenChild(bool applyModifiers)
        {
            // Pooled copies, returned when the using blocks end; the stored list is not reordered.
            using (var roles = RolesDom.GetRoles().ToPooledList())
            using (var skillLevelsCopy = SkillLevelList.ToPooledList())
            {
                // Sorts the level copy and reorders the role list alongside it. Each level stays
                // paired with its role only if GetRoles lists roles in enum order, matching
                // SkillLevelList indexing.
                Sorting.QuickSort(skillLevelsCopy, roles);

                for (int i = 0; i < skillLevelsCopy.Count; i++)
                {
                    // Spreads a row's target over childhood. Example: if childhood lasted 1000
                    // ticks, row {4, 8} gives a per-tick gain between 0.004 and 0.008.
                    var rate0 = TargetComingOfAgeSkillLevels[i][0] / TimeDom.YearsToTicks(PersonalDom.AdultAge);
                    var rate1 = TargetComingOfAgeSkillLevels[i][1] / TimeDom.YearsToTicks(PersonalDom.AdultAge);

                    // Lerp somewhere between [rate0, rate1]
                    var skillIncrease = this.Game.Random.NextFloat() * (rate1 - rate0) + rate0;

                    // Some increase or decrease based on skill increase rate bonuses
                    if (applyModifiers)
                    {
                        skillIncrease = GetModifiedSkillIncrease(skillIncrease, roles[i]);
                    }

                    // The copy's value equals the stored level, since each role is written only
                    // once per call.
                    var newSkillIncrease = skillLevelsCopy[i] + skillIncrease;
                    SetBaseSkillLevelInternal(roles[i], newSkillIncrease, false);
                }
            }
        }

        /// <summary>
        /// Updates how much we like whoever is head of our house. Without a head the approval is 0.
        /// </summary>
        public void UpdateUpwardApprovals()
        {
            // With no house, the previous approval value is kept unchanged.
            if (Character.House != null)
            {
                var head = Character.House.GetCurrentHead();
                if (head == null)
                {
                    ApprovalToHeadLastTick = 0;
                    return;
                }
                ApprovalToHeadLastTick = RelationshipsDom.GetApprovalTowards(Character, head);
            }
        }

        public void AddSkillBonus(ISkillBonus skillBonus)
        {
            SkillBonusList.Add(skillBonus);
            // The event names skillBonus.Role even when the bonus is not role-sensitive and so
            // affects every role.
            using (var eventArgs = CharacterSkillsChangedEventArgs.Get(Character, skillBonus.Role))
            {
                Publish(eventArgs);
            }
        }

        public void RemoveSkillBonus(ISkillBonus skillBonus)
        {
            // Removes the first matching instance; the event is published even when the bonus was
            // not in the list.
            SkillBonusList.Remove(skillBonus);
            using (var eventArgs = CharacterSkillsChangedEventArgs.Get(Character, skillBonus.Role))
            {
                Publish(eventArgs);
            }
        }

        public void RemoveSkillBonus(Func<ISkillBonus, bool> predicate, Action<ISkillBonus> cleanup = null)
        {
            for (int i = 0; i < SkillBonusList.Count; i++)
            {
                var bonus = SkillBonusList[i];
                if (predicate(bonus))
                {
                    SkillBonusList.RemoveAt(i);
                    // Steps back so the element that shifted into slot i is tested too.
                    i--;
                    if (cleanup != null)
                        cleanup(bonus);
                }
            }
            // One general event is published even when nothing matched.
            using (var eventArgs = CharacterSkillsChangedEventArgs.Get(Character))
            {
                Publish(eventArgs);
            }
        }

        /// <summary>
        /// Get the straight skill level of the character for a role
        /// </summary>
        public float GetBaseSkillLevel(HouseRole role)
        {
            return SkillLevelList[(int)role];
        }

        /// <summary>
        /// Get the skill level, modified by any bonuses
        /// </summary>
        public float GetSkillLevel(HouseRole role)
        {
            // Percentage bonuses are taken from the base, not from the running total, so they add
            // instead of compounding. Example: base 50 with +10% and +5 flat gives 60, and two
            // +10% bonuses also give 60.
            var baseSkill = SkillLevelList[(int)role];
            var skillLevel = baseSkill;
            for (int i = 0; i < SkillBonusList.Count; i++)
            {
                var bonus = SkillBonusList[i];
                // Might have been left in when the amount dropped to 0
                if (bonus.Amount == 0) continue;

                // Bonuses that are not role-sensitive apply to every role.
                if (!bonus.IsRoleSensitive || bonus.Role == role)
                {
                    if (bonus.IsPercentage)
                    {
                        skillLevel += baseSkill * bonus.Amount * 0.01f;
                    }
                    else
                    {
                        skillLevel += bonus.Amount;
                    }
                }
            }
            // The bonus-adjusted result is clamped to 0 to 99; the stored base is left unchanged.
            return Math.Min(MaxSkillLevel, Math.Max(0, skillLevel));
        }

        /// <summary>
        /// Get the skill level, modified by any bonuses that relate to the character's current role
        /// </summary>
        internal float GetSkillLevelInCurrentRole()
        {
            var currentRole = RolesDom.GetRole(Character);
            // A character with no role scores 0.
            if (currentRole == null) return 0;
            return GetSkillLevel(currentRole.Value);
        }

        public void SetBaseSkillLevel(HouseRole role, float skillLevel, bool applyTechMultiplier = false)
        {
            var currentSkill = SkillLevelList[(int)role];
            // The logged change is the requested difference, taken before the technology
            // multiplier and the 99 cap. Example: from 95, a request of 120 logs 25 and stores 99.
            var skillChange = Math.Max(0, skillLevel) - currentSkill;
            SetBaseSkillLevelInternal(role, skillLevel, applyTechMultiplier);

            // The change record holds the difference rounded to a whole number.
            Game.Events.AddChangeRecord("Roles.ModifySkillRecord", (int)Math.Round(skillChange), Character, role, null, null);
            using (var eventArgs = CharacterSkillsChangedEventArgs.Get(Character, role))
            {
                Publish(eventArgs);
            }
        }

        public void CharacterFiredMeFromCouncil(Character character)
        {
            LastCharacterToFireMeFromCouncil = character;
            // The tick is stored together with the character.
            LastCharacterToFireMeFromCouncil_Tick = this.Game.Galaxy.CurrentTime.Tick;
        }

        #region DebugActions
        /// <summary>
        /// Lazily yielded: one raise-all action, one +20 action per role, then one lower-all
        /// action. None of them applies the technology multiplier, and the 0 to 99 clamp still
        /// holds, so +20 from 90 gives 99.
        /// </summary>
        public IEnumerable<DebugAction> GetDebugActions()
        {
            yield return new DebugAction("Skill: +20 to ALL",
                () =>
                {
                    foreach (var role in RolesDom.GetRoles())
                    {
                        this.SetBaseSkillLevelInternal(role, this.GetBaseSkillLevel(role) + 20, false);
                        using (var eventArgs = CharacterSkillsChangedEventArgs.Get(Character, role))
                        {
                            this.Publish(eventArgs);
                        }
                    }
                });
            // The foreach variable is fresh on each iteration, so each lambda targets its own
            // role.
            foreach (var role in RolesDom.GetRoles())
            {
                yield return new DebugAction("Skill: +20 to " + role,
                    () =>
                    {
                        this.SetBaseSkillLevelInternal(role, this.GetBaseSkillLevel(role) + 20, false);
                        using (var eventArgs = CharacterSkillsChangedEventArgs.Get(Character, role))
                        {
                            this.Publish(eventArgs);
                        }
                    });
            }
            yield return new DebugAction("Skill: -20 to ALL",
                () =>
                {
                    foreach (var role in RolesDom.GetRoles())
                    {
                        // Clamped at 0, so -20 from 12 gives 0.
                        this.SetBaseSkillLevelInternal(role, this.GetBaseSkillLevel(role) - 20, false);
                        using (var eventArgs = CharacterSkillsChangedEventArgs.Get(Character, role))
                        {
                            this.Publish(eventArgs);
                        }
                    }
                });
        }
        #endregion

        /// <summary>
        /// Lists, one per new line, the reason descriptions of the same bonuses GetSkillLevel
        /// counts for this role; bonuses with a null description add nothing.
        /// </summary>
        internal LazyText GetModifiers(HouseRole role)
        {
            var sb = LazyText.Get();
            for (int i = 0; i < SkillBonusList.Count; i++)
            {
                var bonus = SkillBonusList[i];
                // Might have been left in when the amount dropped to 0
                if (bonus.Amount == 0) continue;

                if (!bonus.IsRoleSensitive || bonus.Role == role)
                {
                    var description = bonus.GetReasonDescription();
                    if (description != null)
                    {
                        sb.Append(Environment.NewLine);
                        sb.Append(description);
                    }
                }
            }
            return sb;
        }

        private void SetBaseSkillLevelInternal(HouseRole role, float skillLevel, bool applyTechMultiplier = false)
        {
            // Scales the change relative to the stored value, decreases included. Example: stored
            // 40, target 41, technology score 200 gives a multiplier of 1.2 and a result of 41.2.
            if (applyTechMultiplier && HouseAreaScores != null)
            {
                var skillChange = skillLevel - SkillLevelList[(int)role];
                skillChange *= CalculateSkillIncreaseMultiplier(HouseAreaScores.GetRoleScore(HouseRole.Technology));
                skillLevel = SkillLevelList[(int)role] + skillChange;
            }

            // Every write through this method is clamped to 0 to 99.
            SkillLevelList[(int)role] = Math.Min(MaxSkillLevel, Math.Max(0, skillLevel));
        }

        public static float CalculateSkillIncreaseMultiplier(float houseTechnologyScore)
        {
            // A score of 0 gives 1 and a score of 500 gives 1.5; a negative score shrinks changes.
            return 1f + (houseTechnologyScore * 0.001f);
        }

        private float GetModifiedSkillIncrease(float skillIncrease, HouseRole role)
        {
            var skillBonus = GetModifier(role);

            // The summed bonus is a fraction: 0.25 makes the increase 1.25 times as large, and
            // anything at or below -1 leaves it at 0 after the floor below.
            skillIncrease += (skillIncrease * skillBonus);
            skillIncrease = Math.Max(0, skillIncrease);

            return skillIncrease;
        }

        /// <summary>
        /// Sums the skill-rate flag effects for this role from the character and from its house,
        /// each Amount read as a percent. Example: +20 on the character and -10 on the house give
        /// 0.1.
        /// </summary>
        private float GetModifier(HouseRole role)
        {
            float skillBonus = 0f;
            var entityFlags = Character.Get<EntityFlags>();
            if (entityFlags != null)
                using (var bonuses = entityFlags.GetAllFlagEffects<ISkillIncreaseRateBonusFlagEffect>())
                    for (int j = 0; j < bonuses.Count; j++)
                        if (bonuses[j].Role == role)
                            skillBonus += bonuses[j].Amount / 100f;

            if (Character.House != null)
            {
                var houseEntityFlags = Character.House.Get<EntityFlags>();
                if (houseEntityFlags != null)
                    using (var bonuses = houseEntityFlags.GetAllFlagEffects<ISkillIncreaseRateBonusFlagEffect>())
                        for (int j = 0; j < bonuses.Count; j++)
                            if (bonuses[j].Role == role)
                                skillBonus += bonuses[j].Amount / 100f;
            }

            return skillBonus;
        }
    }

    /// <summary>
    /// Pooled event arguments. Callers wrap them in using so they return to the pool after Publish.
    /// </summary>
    internal class CharacterSkillsChangedEventArgs : DisposablePooledObject
    {
        /// <summary>
        /// Marks the event as affecting only the given role.
        /// </summary>
        public static CharacterSkillsChangedEventArgs Get(Character character, HouseRole role)
        {
            var retVal = Get<CharacterSkillsChangedEventArgs>(() => new CharacterSkillsChangedEventArgs(), 128);
            retVal.Character = character;
            retVal.IsChangeForSpecificRole = true;
            retVal.Role = role;
            return retVal;
        }

        /// <summary>
        /// Role is not reset here and may hold a previous use's value, so read it only when
        /// IsChangeForSpecificRole is true.
        /// </summary>
        public static CharacterSkillsChangedEventArgs Get(Character character)
        {
            var retVal = Get<CharacterSkillsChangedEventArgs>(() => new CharacterSkillsChangedEventArgs(), 128);
            retVal.Character = character;
            retVal.IsChangeForSpecificRole = false;
            return retVal;
        }

        public Character Character { get; private set; }
        public bool IsChangeForSpecificRole { get; private set; }
        public HouseRole Role { get; private set; }

        private CharacterSkillsChangedEventArgs() { }

        protected override void OnRelease()
        {
            base.OnRelease();
            // Drops the character reference on return to the pool; the role and flag are
            // overwritten by the next Get.
            Character = null;
        }
    }
}
