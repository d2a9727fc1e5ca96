/*
 * Tracks one star system's economy: its infrastructure level, the loot that can be taken from it,
 * and the wealth it produces each tick. A static constructor builds two tables once, mapping each
 * level to an upgrade cost and to a base income. TickEconomy takes a snapshot of the level, adds
 * the base bonus from flags, and scales the result by percentage modifiers from the flags of the
 * system and of its ruling house. Members that read flags or the masked level rely on OnAttach
 * having resolved them first. Level changes pass through SetInfrastructureLevel, which records the
 * change and publishes an event.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.Components;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.EconomySys
{
    internal class StarEconomy : StarSystemComponent, IPersistable, IPreTurnEventHandler, ISimulationTriggerHandler, IIdentifiesIfEnabled, IDebugActionFactory, IStoryEventFactory
    {
        /// <summary>
        /// Exposes the real infrastructure level through MaskedComponentValue, and
        /// GetMaskedBaseWealthGenerated uses its Value as the income-table index.
        /// </summary>
        public class MaskedInfrastructureLevelOfStarSystem : MaskedComponentValue<StarEconomy, int>
        {
            public MaskedInfrastructureLevelOfStarSystem(StarEconomy starEconomy) : base(starEconomy)
            {
            }

            protected override int GetRealValue()
            {
                return Source.InfrastructureLevel;
            }
        }
        public const float BaseWealthGeneratedAtLevel1 = 5f;
        public const float BaseWealthGeneratedIncrementPerLevel = 0.5f;
        private static readonly float EconomyDecayRate;
        public const float CostToUpgradeToLevel2 = 40f;
        public const float CostToUpgradeMultiplierPerLevel = 1.15f;
        
        /// <summary>
        /// Indexed by target level. Levels 0 and 1 cost 0, level 2 costs 40, and each later level
        /// costs the previous cost times 1.15, rounded: level 3 is 46 and level 4 is round(52.9) =
        /// 53. The table holds 103 entries, covering levels 0 to 102.
        /// </summary>
        private static readonly List<float> _CostToUpgradeToLevel;
        public static IList<float> CostToUpgradeToLevel { get; private set; }
        
        /// <summary>
        /// Base income by level: level 0 gives 0, level 1 gives 5, and each level after that adds
        /// 0.5, so level 2 gives 5.5 and level 10 gives 9.5. Valid indices run from 0 to 102.
        /// </summary>
        private static readonly List<float> IncomeAtLevel;

        [PersistableProperty]
        public int InfrastructureLevel { get; private set; }
        /// <summary>
        /// Set only in TickEconomy, so it can differ from InfrastructureLevel if the level changes
        /// between ticks.
        /// </summary>
        [PersistableProperty]
        public int InfrastructureLevelThisTick { get; private set; }

        [PersistableProperty]
        [ModifyInNextMajorRelease]
        public int WearLevel { get; private set; }
        public MaskedInfrastructureLevelOfStarSystem MaskedInfrastructureLevel { get; private set; }
        public const int WearResetAt = 10;

        [PersistableProperty]
        public float BaseWealthGeneratedThisTick { get; private set; }

        /// <summary>
        /// Sum of the base wealth flag effects on this system, added to the income of its level.
        /// </summary>
        [PersistableProperty]
        public float BaseWealthGeneratedBonus { get; private set; }

        /// <summary>
        /// Wealth generated is the amount of money star system produces each turn
        /// </summary>
        [PersistableProperty]
        public float WealthGeneratedThisTick { get; private set; }

        /// <summary>
        /// Read-only view created in OnAttach. It holds one report row for each wealth modifier
        /// applied by the latest TickEconomy.
        /// </summary>
        public IList<IPersistableTextAppendable> WealthGeneratedEffectList { get; private set; }
        [PersistableProperty]
        private IEnumerable<IPersistableTextAppendable> WealthGeneratedEffectList_Persistence
        {
            get
            {
                return _WealthGeneratedEffectList;
            }
            set
            {
                // Loading copies the persisted rows into a fresh mutable list.
                _WealthGeneratedEffectList = new List<IPersistableTextAppendable>(value);
            }
        }
        private List<IPersistableTextAppendable> _WealthGeneratedEffectList = new List<IPersistableTextAppendable>();
        [PersistableProperty]
        public int LootLevel { get; private set; }
        public const int SoftMaxLoot = 10;
        public const float RaidWealthGainMultiplier = 30f;

        private EconomyDom EconomyDom;
        private MapDom MapDom;
        private EntityFlags Flags;
        /// <summary>
        /// Runs once per type, before any instance uses the tables.
        /// </summary>
        static StarEconomy()
        {
            EconomyDecayRate = Parameters.GetFloat("EconomySys.EconomyDecayRate");
            _CostToUpgradeToLevel = new List<float>();
            IncomeAtLevel = new List<float>();

            //Level0
            _CostToUpgradeToLevel.Add(0f);
            IncomeAtLevel.Add(0f);
            //Level1
            _CostToUpgradeToLevel.Add(0f);
            IncomeAtLevel.Add(BaseWealthGeneratedAtLevel1);

            _CostToUpgradeToLevel.Add(CostToUpgradeToLevel2);
            IncomeAtLevel.Add(IncomeAtLevel[IncomeAtLevel.Count - 1] + BaseWealthGeneratedIncrementPerLevel);
            // Adds levels 3 to 102 after the three hand-written entries.
            for (int i = 0; i < 100; i++)
            {
                // Rounding happens at every step, so each cost builds on the already rounded
                // previous cost rather than on an exact power of 1.15.
                _CostToUpgradeToLevel.Add((float)Math.Round(_CostToUpgradeToLevel[_CostToUpgradeToLevel.Count - 1] * CostToUpgradeMultiplierPerLevel));
                IncomeAtLevel.Add(IncomeAtLevel[IncomeAtLevel.Count - 1] + BaseWealthGeneratedIncrementPerLevel);
            }

            CostToUpgradeToLevel = _CostToUpgradeToLevel.AsReadOnly();
        }

        public override void OnAttach()
        {
            this.EconomyDom = this.Game.Domains.Get<EconomyDom>();
            this.MapDom = this.Game.Domains.Get<MapDom>();
            Flags = this.StarSystem.Get<EntityFlags>();
            // The masked level and the read-only list view are created here, so they are null
            // until the component is attached.
            MaskedInfrastructureLevel = new MaskedInfrastructureLevelOfStarSystem(this);
            WealthGeneratedEffectList = _WealthGeneratedEffectList.AsReadOnly();
        }

        public void PreTurnEvent()
        {
            // Loot grows by one per turn until it reaches SoftMaxLoot. SetLootLevel clamps only at
            // zero, so it can push the level past 10, and then this step leaves it unchanged.
            if (LootLevel < SoftMaxLoot)
            {
                LootLevel++;
            }
            //Handle situation where for whatever reason low infra with people still exist
            if (StarSystem.IsPopulated() && InfrastructureLevel <= 0)
            {
                this.Game.Domains.Get<EconomyDom>().CollapseEventLogic.Collapse(StarSystem);
            }
        }
        IEnumerable<DebugAction> IDebugActionFactory.GetDebugActions()
        {
            yield return new DebugAction("Economy: Infrastructure Level +1", () => SetInfrastructureLevel(InfrastructureLevel + 1));

            if (InfrastructureLevel > 0)
            {
                yield return new DebugAction("Economy: Infrastructure Level -1", () => SetInfrastructureLevel(InfrastructureLevel - 1));
            }

            // The level is zeroed before Collapse runs, so the collapse logic sees a system with
            // no infrastructure.
            yield return new DebugAction("Core: Colony Collapse", () =>
            {
                SetInfrastructureLevel(0);
                Game.Domains.Get<EconomyDom>().CollapseEventLogic.Collapse(StarSystem);
            });
        }
        IEnumerable<DebugAction> IStoryEventFactory.GetDebugActions()
        {
             return MapDom.StoryEventsOnColonyRebuilt.GetPrimingActions(StarSystem);
        }

        public void SetInfrastructureLevel(int value)
        {
            // Negative requests become 0. For example, AddInfrastructureLevel(-5) at level 3 sets
            // the level to 0 and records a delta of -3.
            value = Math.Max(0, value);

            if (InfrastructureLevel != value)
            {
                // The delta is computed before the new level is assigned, so it reflects the
                // actual change after clamping.
                Game.Events.AddChangeRecord("Economy.ModifyInfrastructureLevelRecord", value - InfrastructureLevel, StarSystem);

                var oldValue = InfrastructureLevel;
                InfrastructureLevel = value;

                // The args are disposed right after Publish returns.
                using (var e = InfrastructureLevelChangedEventArgs.Get(StarSystem, oldValue, InfrastructureLevel))
                {
                    StarSystem.Get<InfrastructureLevelChangedEvent>().Publish(e);
                }
            }
        }

        public void SetLootLevel(int value)
        {
            value = Math.Max(0, value);

            if (LootLevel != value)
            {
                LootLevel = value;

                // The record carries the loot gain computed at the new loot level.
                Game.Events.AddChangeRecord("Economy.ModifyLootLevelRecord",
                                            StarSystem, new Engine.Actions.Cost(0, GetLootWealthGain()));
            }
        }

        public float GetLootWealthGain()
        {
            // Scales 30 by loot fullness and by base income relative to level 1. With loot 5 at
            // level 1 and no bonus, the gain is 30 × 0.5 × 1 = 15. With loot 10 at level 11,
            // income is 10, so the gain is 30 × 1 × 2 = 60.
            return RaidWealthGainMultiplier * (((float)LootLevel) / SoftMaxLoot) * (GetBaseWealthGenerated() / BaseWealthGeneratedAtLevel1);
        }
        public void AddInfrastructureLevel(int delta)
        {
            SetInfrastructureLevel(InfrastructureLevel + delta);
        }

        public float GetCostOfInvestment()
        {
            // Returns the price of the next level, so at level 2 this is 46. The current level
            // must be at most 101 for the index to exist.
            return CostToUpgradeToLevel[InfrastructureLevel + 1];
        }

        public float GetBaseWealthGenerated()
        {
            return IncomeAtLevel[InfrastructureLevel] + BaseWealthGeneratedBonus;
        }

        public float GetMaskedBaseWealthGenerated()
        {
            // Same sum as GetBaseWealthGenerated, except that the income comes from the masked
            // level and the bonus stays unmasked.
            return IncomeAtLevel[MaskedInfrastructureLevel.Value] + BaseWealthGeneratedBonus;
        }

        /// <summary>
        /// Called when a base wealth flag effect is added to or removed from this system.
        /// </summary>
        public void RecalculateBaseWealthGenerated()
        {
            // Starts from zero so that repeated calls rebuild the sum from scratch instead of
            // adding the same effects again. Fixed and ranged effects both contribute.
            BaseWealthGeneratedBonus = 0;
            using (var flags = Flags.GetAllFlagEffects<BaseWealthGeneratedFlagEffect>())
            {
                for (var i = 0; i < flags.Count; i++)
                {
                    BaseWealthGeneratedBonus += flags[i].Config.Amount;
                }
            }
            using (var flags = Flags.GetAllFlagEffects<BaseWealthGeneratedRangedFlagEffect>())
            {
                for (var i = 0; i < flags.Count; i++)
                {
                    BaseWealthGeneratedBonus += flags[i].Amount;
                }
            }
        }

        public void TickEconomy()
        {
            InfrastructureLevelThisTick = InfrastructureLevel;
            // Uses the snapshot rather than the live level, so every value this tick shares one
            // level. For example, level 2 plus a bonus of 1 gives 6.5.
            BaseWealthGeneratedThisTick = IncomeAtLevel[InfrastructureLevelThisTick] + BaseWealthGeneratedBonus;
            // Percentage modifiers add to a base of 1 instead of multiplying one another. For
            // example, +0.2 and -0.1 give 1.1, which turns 6.5 into 7.15.
            var modifier = 1f;
            // Cleared so the report lists only the modifiers applied on this tick.
            _WealthGeneratedEffectList.Clear();
            using (var flags = Flags.GetAllFlagEffects<IWealthGeneratedBonus>())
            {
                for (var i = 0; i < flags.Count; i++)
                {
                    modifier += flags[i].GetPercentageModifier();
                    _WealthGeneratedEffectList.Add(flags[i].GetReportRow());
                }
            }

            // A system with no ruling house gets only its own flag modifiers.
            if (StarSystem.RulingHouse != null)
            {
                using (var flags = StarSystem.RulingHouse.Get<EntityFlags>().GetAllFlagEffects<IWealthGeneratedBonus>())
                {
                    for (var i = 0; i < flags.Count; i++)
                    {
                        modifier += flags[i].GetPercentageModifier();
                        _WealthGeneratedEffectList.Add(flags[i].GetReportRow());
                    }
                }
            }

            // Negative modifiers adding up to below -1 would produce negative wealth, since no
            // clamp is applied here.
            WealthGeneratedThisTick = BaseWealthGeneratedThisTick * modifier;
        }
    }
}
