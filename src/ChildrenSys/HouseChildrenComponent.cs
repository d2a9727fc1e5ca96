/*
 * Tracks how many members a house may fairly have and which married couples hold permission for
 * another child. A static income table maps gross income to a population limit. Each economy tick
 * moves the persisted limit a quarter of the way toward the table value. GetFairPopulationLimit
 * floors that limit for the tooltip, the comfort rating and the overflow check run when a
 * character joins the house. A house merge is bracketed by a pre and a post event that hold the
 * limit at the combined head count and then install a merged limit, while permissions are stored
 * under both spouses, expire by age or remarriage, and are purged by Trim.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.ChildrenSys;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Events;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;

namespace Telmetra.StarDynasties.Engine.ChildrenSys
{
    /// <summary>
    /// Attached to a House; OnAttach caches the domains that the handlers and permission methods
    /// use, and OnStart then subscribes to the four house events.
    /// </summary>
    [AttachOnEnable(typeof(House))]
    [DetachOnDisable(true)]
    internal class HouseChildrenComponent : HouseComponent, IPersistable, ITrimmable,
        IEntityEventSubscriber<HouseEconomyTickedEventArgs>,
        IEntityEventSubscriber<CharacterHouseChangedEventArgs>,
        IEntityEventSubscriber<HouseMergePreEventArgs>,
        IEntityEventSubscriber<HouseMergePostEventArgs>
    {
        /// <summary>
        /// Upper bound on the limit and last index of the income table, which therefore holds 101
        /// entries (indices 0 to 100).
        /// </summary>
        private const int MaxFairPopulationLimit = 100;

        private static ILog Log = LogManager.GetLogger(typeof(HouseChildrenComponent));

        /// <summary>
        /// Permissions older than this many whole years fail HasPermission and are dropped by Trim.
        /// </summary>
        private static readonly int ChildPermitExpiryInYears =
            Parameters.GetInt("ChildrenSys.ChildPermitExpiryInYears");

        private static readonly float GrossIncomeToPopulationQuotaMultiplier =
            Parameters.GetFloat("ChildrenSys.GrossIncomeToPopulationQuotaMultiplier");

        /// <summary>
        /// Initial value of FairPopulationLimit until an economy tick or merge changes it.
        /// </summary>
        private static readonly int AdministrativeHousePopulationLimit =
            Parameters.GetInt("ChildrenSys.AdministrativeHousePopulationLimit");


        #region IncomeRequiredForHouseSizesList

        private static readonly ExtraMath.DiminishingReturnsTable
            IncomeDiminishingReturns =
                new ExtraMath.DiminishingReturnsTable(200, 0.965); // Just for reference.

        /// <summary>
        /// Entry i is the gross income needed for a fair limit of i; filled once by the static
        /// constructor and read by the lookup, the reverse lookup and the tooltip rows.
        /// </summary>
        private static List<float> IncomeRequiredForHouseSizeList = new List<float>();

        static HouseChildrenComponent()
        {
            // Sizes 0 to 5 need no income, so any non-negative income yields a limit of at least
            // 5.
            for (int i = 0; i <= 5; i++)
            {
                IncomeRequiredForHouseSizeList.Add(0f);
            }

            // Sizes 6 to 11 cost 1.5, 3, 4.5, 6, 7.5 and 9; multiples of 1.5 are exact in float,
            // so 9 is reached and included.
            for (float income = 1.5f; income <= 9f; income += 1.5f)
            {
                IncomeRequiredForHouseSizeList.Add(income);
            }

            // From size 12 on, each group of three entries adds the same step, and the step grows
            // by one per group: 11, 13, 15, then 18, 21, 24, then 28, 32, 36, continuing until
            // index 100.
            float step = 2f;
            while (IncomeRequiredForHouseSizeList.Count < MaxFairPopulationLimit + 1)
            {
                for (int i = 0; i < 3 && IncomeRequiredForHouseSizeList.Count < MaxFairPopulationLimit + 1; i++)
                {
                    IncomeRequiredForHouseSizeList.Add(
                        IncomeRequiredForHouseSizeList[IncomeRequiredForHouseSizeList.Count - 1] + step);
                }

                step++;
            }
        }

        #endregion

        /// <summary>
        /// Returns the largest size whose required income is met, by finding the first entry above
        /// the income and stepping back one. Example: income 10 passes 9 at index 11 and stops at
        /// 11 at index 12, giving 11. Negative income returns 0; income at or above the last entry
        /// returns the maximum.
        /// </summary>
        public static double CalculateFairPopulationLimit(double grossIncome)
        {
            for (int i = 1; i < IncomeRequiredForHouseSizeList.Count; i++)
            {
                if (grossIncome < IncomeRequiredForHouseSizeList[i])
                {
                    return i - 1;
                }
            }

            return MaxFairPopulationLimit;
        }

        /// <summary>
        /// Reverse lookup that clamps the size into 0..100 first; for example 12 returns 11, and
        /// 150 returns the entry for 100.
        /// </summary>
        public static float GetRequiredIncomeForFairPopulationLimit(int value)
        {
            value = Math.Max(0, Math.Min(MaxFairPopulationLimit, value));
            return IncomeRequiredForHouseSizeList[value];
        }

        /// <summary>
        /// Builds hover text: member count against the floored limit, an explanation, and for the
        /// player's own house the income rows around its limit plus lists of pregnant members and
        /// of couples trying for a child. Returns empty text when the game, house or component is
        /// missing.
        /// </summary>
        public static LazyText GetFairPopulationLimitTooltip(Game game, House house)
        {
            if (game == null || house == null) return LazyText.Empty;

            HouseChildrenComponent hcc = house.Get<HouseChildrenComponent>();
            if (hcc == null) return LazyText.Empty;

            LazyText rtn = LazyText.Get()
                .Append("Members: ")
                .AppendNeutral(house.LivingMemberList.Count)
                .Append(" / ")
                .AppendNeutral(hcc.GetFairPopulationLimit());

            rtn.Append(Environment.NewLine);
            rtn.Append(Environment.NewLine +
                       "Because space is limited in the colonies, it is considered every house's responsibility to limit its population and consumption of colony resources." +
                       Environment.NewLine + Environment.NewLine +
                       "The maximum that is considered fair for a house is proportional to its wealth, since rich houses tend to provide more value to their colony than they consume.");
            if (house.IsPlayerHouse())
            {
                rtn.Append(" This is how much ", house,
                           " can support, given its average recent income;");
                if (house.IsEnabled)
                {
                    int population = house.Get<HouseChildrenComponent>().GetFairPopulationLimit();
                    // Shows up to three sizes either side of the current limit, never below 1 or
                    // past the table end; a limit of 11 gives rows 8 to 14, with row 11
                    // highlighted.
                    for (int i = Math.Max(1, population - 3);
                        i <= Math.Min(population + 3, IncomeRequiredForHouseSizeList.Count - 1);
                        i++)
                    {
                        if (i == population)
                        {
                            rtn.Append(Environment.NewLine + "  <pv>" + i.ToString() + ":  (at " +
                                       IncomeRequiredForHouseSizeList[i].ToString("n1"), Cost.MoneyIconElement,
                                       ")</pv>");
                        }
                        else
                        {
                            rtn.Append(Environment.NewLine + "  " + i.ToString() + ":  (at " +
                                       IncomeRequiredForHouseSizeList[i].ToString("n1"), Cost.MoneyIconElement, ")");
                        }
                    }
                }

                using (PooledList<Character> pregnantMelist = PooledList<Character>.Get(house.LivingMemberList.Count))
                using (
                    PooledList<Character> childlessAndInactivMeList =
                        PooledList<Character>.Get(house.LivingMemberList.Count))
                {
                    ChildrenDom childrenDom = game.Domains.Get<ChildrenDom>();
                    PersonalDom personalDom = game.Domains.Get<PersonalDom>();
                    // Pregnant members go only to the first list; a member counts as trying only
                    // if she is female, can have children with her spouse, is permitted her next
                    // child, and neither she nor her spouse is under arrest.
                    for (int i = 0; i < house.LivingMemberList.Count; i++)
                    {
                        if (house.LivingMemberList[i].IsPregnant())
                        {
                            pregnantMelist.Add(house.LivingMemberList[i]);
                        }
                        else if ((house.LivingMemberList[i].Sex == BiologicalSex.Female) &&
                                 childrenDom.CanHaveChildrenWithSpouse(house.LivingMemberList[i]) &&
                                 childrenDom.IsPermittedToHaveNextChild(house.LivingMemberList[i]) &&
                                 !house.LivingMemberList[i].Get<CharacterArrest>().IsUnderArrest &&
                                 !personalDom.GetSpouse(house.LivingMemberList[i]).Get<CharacterArrest>()
                                     .IsUnderArrest)
                        {
                            childlessAndInactivMeList.Add(house.LivingMemberList[i]);
                        }
                    }

                    // Adds one blank line before the lists, and only when at least one of them has
                    // entries.
                    if (pregnantMelist.Count > 0 || childlessAndInactivMeList.Count > 0)
                    {
                        rtn.Append(Environment.NewLine);
                    }

                    if (pregnantMelist.Count > 0)
                    {
                        rtn.Append(Environment.NewLine + "The following members are pregnant:");
                        for (int i = 0; i < pregnantMelist.Count; i++)
                        {
                            rtn.Append(Environment.NewLine + " - <indent=6em>", pregnantMelist[i], "</indent>");
                        }
                    }

                    if (childlessAndInactivMeList.Count > 0)
                    {
                        rtn.Append(Environment.NewLine + "The following members are currently trying to have a child:");
                        for (int i = 0; i < childlessAndInactivMeList.Count; i++)
                        {
                            rtn.Append(Environment.NewLine + " - <indent=6em>", childlessAndInactivMeList[i], " and ",
                                personalDom.GetSpouse(childlessAndInactivMeList[i]), "</indent>");
                        }
                    }
                }
            }
            else
            {
                rtn.Append(Environment.NewLine +
                           "Hovering over this indicator for your house will show you how the limit has been calculated for it.");
            }


            return rtn;
        }


        #region Dirty Logic

        /// <summary>
        /// Smoothed, fractional limit saved with the game; callers read it through
        /// GetFairPopulationLimit, which floors it.
        /// </summary>
        [PersistableField] private float FairPopulationLimit = AdministrativeHousePopulationLimit;

        private PersonalDom PersonalDom;
        private ChildrenDom ChildrenDom;
        /// <summary>
        /// Holds the limit computed in the merge pre event until the post event installs it; it is
        /// not persisted.
        /// </summary>
        private int PostMergeFairPopulationLimit;


        public override void OnAttach()
        {
            PersonalDom = Game.Domains.Get<PersonalDom>();
            ChildrenDom = Game.Domains.Get<ChildrenDom>();
        }

        public override void OnStart()
        {
            House.Get<HouseEconomy>().Subscribe(this);
            House.Get<CharacterHouseChangedEvent>().Subscribe(this);
            House.Get<HouseMergePreEvent>().Subscribe(this);
            House.Get<HouseMergePostEvent>().Subscribe(this);
        }

        /// <summary>
        /// Iterates a copy of the keys because RemovePermission deletes entries, sometimes both
        /// spouses at once; a spouse already removed is then found missing and the removal does
        /// nothing.
        /// </summary>
        public void Trim()
        {
            foreach (Character character in PermissionDictionary.Keys.ToList())
            {
                if (!HasPermission(character))
                {
                    RemovePermission(character);
                }
            }
        }


        /// <summary>
        /// Moves the limit a quarter of the way toward this tick's table value, so one unusual tick
        /// changes it little. Example: limit 10 with a target of 14 becomes 11, then 11.75, then
        /// 12.31; because the value is floored, the visible limit trails the target.
        /// </summary>
        public void HandleEvent(Entity entity, HouseEconomyTickedEventArgs eventArgs)
        {
            FairPopulationLimit = ExtraMath.Lerp(FairPopulationLimit,
                (float) CalculateFairPopulationLimit(House.Get<HouseEconomy>().GrossIncomeThisTick), 0.25f);
        }

        public void HandleEvent(Entity entity, CharacterHouseChangedEventArgs eventArgs)
        {
            // Acts only when a character arrives in this house outside new-game generation and the
            // living count then exceeds the floored limit.
            if (eventArgs.NewHouse == House && !Game.IsGeneratingNewGame &&
                House.LivingMemberList.Count() > GetFairPopulationLimit())
            {
                if (House.IsPlayerHouse())
                {
                    Game.Domains.Get<TutorialDom>()
                        .EnsureShown<ChildrenTutorial>();
                }

                // The update is placed at the home system and names the current head, whose moral
                // acts are triggered for allowing the overflow, before the update is closed.
                EventUpdate eventUpdate =
                    Game.Events.OpenUpdate("ChildrenSys.AllowedPopOverflowUpdate", ContextWhileOpen.Normal,
                        StoryAbstraction.TightDependent);
                eventUpdate.SetLocation(House.HomeSystem);
                eventUpdate.AddRelatedCharacter(House.GetCurrentHead(), MinimumImportance.Highest, "Character");
                ChildrenDom.AllowedPopOverflowShaltNot.TriggerMoralActs(eventUpdate, House.GetCurrentHead());
                Game.Events.CloseUpdate(eventUpdate);
            }

        }

        /// <summary>
        /// Runs only on the surviving house. The merged limit keeps the master's limit and adds the
        /// part of each limit that members actually fill. Example: master limit 8 with 6 members
        /// and other limit 5 with 7 members gives max(8, 6 + 5) = 11.
        /// </summary>
        public void HandleEvent(Entity entity, HouseMergePreEventArgs eventArgs)
        {
            if (House == eventArgs.MasterHouse)
            {
                int originalMemberCount = eventArgs.MasterHouse.LivingMemberList.Count();
                int otherMemberCount = eventArgs.OtherHouse.LivingMemberList.Count();
                HouseChildrenComponent otherClassOfHcc = eventArgs.OtherHouse.Get<HouseChildrenComponent>();
                int masterLimit = GetFairPopulationLimit();
                int otherLimit = otherClassOfHcc.GetFairPopulationLimit();
                PostMergeFairPopulationLimit = Math.Max(masterLimit,
                    Math.Min(masterLimit, originalMemberCount) + Math.Min(otherLimit, otherMemberCount));
                // Temporarily raises the limit to the combined member count, so members who move
                // in during the merge do not push the count over the limit and raise the overflow
                // event.
                FairPopulationLimit = originalMemberCount + otherMemberCount;
            }
        }

        public void HandleEvent(Entity entity, HouseMergePostEventArgs eventArgs)
        {
            if (House == eventArgs.MasterHouse)
            {
                // Replaces the temporary merge limit with the value the pre event computed for
                // this merge.
                FairPopulationLimit = PostMergeFairPopulationLimit;
            }
        }

        /// <summary>
        /// Sets the limit straight to the table value, skipping the per-tick smoothing.
        /// </summary>
        public void UpdateLimitBasedOnCurrentIncome()
        {
            FairPopulationLimit = (float) CalculateFairPopulationLimit(House.Get<HouseEconomy>().GrossIncomeThisTick);
        }

        public int GetFairPopulationLimit()
        {
            return (int) Math.Floor(FairPopulationLimit);
        }

        /// <summary>
        /// Appends to the caller's list without clearing it, and adds nothing when the house has no
        /// current head.
        /// </summary>
        public void GetMembersThatCanBePermittedNextChildByHead(List<Character> memberList)
        {
            Character head = House.GetCurrentHead();
            if (head != null)
            {
                foreach (Character character in House.LivingMemberList)
                {
                    if (ChildrenDom.CanPermitNextChild(head, character))
                    {
                        memberList.Add(character);
                    }
                }
            }
        }


        /// <summary>
        /// Both spouses of a couple map to the same ChildPermission object, which lets
        /// RemovePermission tell whether the other spouse's entry belongs to the same grant.
        /// </summary>
        [PersistableField] private PersistableDictionary<Character, ChildPermission> PermissionDictionary =
            new PersistableDictionary<Character, ChildPermission>();


        /// <summary>
        /// Rates crowding against the floored limit and counts permitted but unborn children as
        /// potential members. Example with a limit of 10: 6 members and 2 potential is Great (8 is
        /// at most 8); 7 and 2 is Good; 9 members is Neutral; 10 is Bad; 11 is Terrible.
        /// </summary>
        public HousePopulationComfort
            GetPopComfort()
        {
            float existingMembers = House.LivingMemberList.Count((m) => m.IsAlive());
            float potentialMembers = ChildrenDom.GetNumPermittedPotentialChildren(House);
            float populationLimit = GetFairPopulationLimit();
            if (existingMembers + potentialMembers <= populationLimit * 0.8f)
                return HousePopulationComfort.Great;
            if (existingMembers <= populationLimit * 0.8f && existingMembers + potentialMembers <= populationLimit)
                return HousePopulationComfort.Good;
            if (existingMembers <= populationLimit * 0.9f)
                return HousePopulationComfort.Neutral;
            if (existingMembers <= populationLimit)
                return HousePopulationComfort.Bad;
            return HousePopulationComfort.Terrible;
        }

        #endregion IDirty Logic

        /// <summary>
        /// Higher numeric values mean more room.
        /// </summary>
        public enum HousePopulationComfort
        {
            Great = 4,
            Good = 3,
            Neutral = 2,
            Bad = 1,
            Terrible = 0
        }

        #region Permission Logic

        /// <summary>
        /// Shared record of one couple's grant and of when it was made.
        /// </summary>
        private class ChildPermission : IPersistable
        {
            [PersistableProperty]
            public Character FemaleSpouse
            {
                get;
                private set;
            }

            [PersistableProperty]
            public Character MaleSpouse
            {
                get;
                private set;
            }

            [PersistableProperty]
            public WorldTime Timestamp // When it was granted
            {
                get;
                private set;
            }

            public ChildPermission(Character femaleSpouse, Character maleSpouse, WorldTime timestamp)
            {
                FemaleSpouse = femaleSpouse;
                MaleSpouse = maleSpouse;
                Timestamp = timestamp;
            }

            /// <summary>
            /// Asserts that the character belongs to this permission and returns the partner.
            /// </summary>
            public Character GetOtherSpouse(Character character)
            {
                Error.Assert(character == FemaleSpouse || character == MaleSpouse);
                if (character != FemaleSpouse) return FemaleSpouse;
                return MaleSpouse;
            }
        }

        /// <summary>
        /// Looks up the spouse, asserts that both exist, and stores one new permission under both
        /// spouses, replacing any earlier entry either of them had.
        /// </summary>
        public void AddPermission(Character character)
        {
            Character femaleSpouse, maleSpouse;
            if (character.Sex == BiologicalSex.Female)
            {
                femaleSpouse = character;
                maleSpouse = PersonalDom.GetSpouse(femaleSpouse);
            }
            else
            {
                maleSpouse = character;
                femaleSpouse = PersonalDom.GetSpouse(maleSpouse);
            }

            Error.Assert(femaleSpouse != null && maleSpouse != null);
            var ChildPermission = new ChildPermission(maleSpouse, femaleSpouse, Game.Galaxy.CurrentTime);
            PermissionDictionary[maleSpouse] = ChildPermission;
            PermissionDictionary[femaleSpouse] = ChildPermission;

            if (Log.IsDebugEnabled)
            {
                Log.Debug("Added permission for " + maleSpouse + " and " + femaleSpouse +
                          " to have an additional child");
            }
        }

        /// <summary>
        /// Removes the character's entry, then the other spouse's entry only if it is the same
        /// object, so a later permission the other spouse holds with someone else survives. Does
        /// nothing when the character has no entry.
        /// </summary>
        public void RemovePermission(Character character)
        {
            if (PermissionDictionary.TryGetValue(character, out ChildPermission permission))
            {
                PermissionDictionary.Remove(character);
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("Removed " + character +
                              "'s permission to have an additional child");
                }

                Character otherSpouse = permission.GetOtherSpouse(character);
                if (PermissionDictionary.TryGetValue(otherSpouse, out ChildPermission otherPermission) &&
                    permission == otherPermission)
                {
                    PermissionDictionary.Remove(otherSpouse);
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug("Removed " + otherSpouse +
                                  "'s permission to have an additional child");
                    }
                }
            }
        }

        /// <summary>
        /// True only when a permission exists, the character is still married to the partner named
        /// in it, and no more than the expiry count of whole years has passed since it was granted.
        /// </summary>
        public bool HasPermission(Character character)
        {
            PermissionDictionary.TryGetValue(character, out ChildPermission permission);
            return permission != null &&
                   PersonalDom.GetSpouse(character) == permission.GetOtherSpouse(character) &&
                   TimeDom.FloorDifferenceInYears(permission.Timestamp, Game.Galaxy.CurrentTime) <=
                   ChildPermitExpiryInYears;
        }
        #endregion
    }
}
