/*
 * Defines an assignment in which a house works to raise the tax it collects from one of its direct
 * vassals. Get hands out pooled, initialized instances, and IsValid requires the acting house to
 * be the target's master. The nested utility scores the task by the target's share of the house's
 * systems plus a small infrastructure term. While the assignment runs, an ImproveTaxFlagEffect
 * sits on the target house, and its amount is recomputed from the assignment's current
 * effectiveness.
 */
using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys
{
    class ImproveTaxAssignment : AssignmentOnHouse
    {
        public static ImproveTaxAssignment Get(Game game, ImproveTaxAssignmentFactory factory, House house, House targetHouse)
        {
            // Instances come from a pool and are reinitialized here, so all state must be set by
            // InitializeAssignmentOnHouse rather than by the constructor.
            var assignment = Memory.DisposablePooledObject.Get<ImproveTaxAssignment>(() => new ImproveTaxAssignment(), 128);
            assignment.InitializeAssignmentOnHouse(game, "Economy.ImproveTaxAssignment", factory, house, targetHouse);
            return assignment;
        }

        /// <summary>
        /// Private, so instances can be obtained only through Get.
        /// </summary>
        ImproveTaxAssignment() : base() { }

        public override string[] GetPlayerActionHierarchy()
        {
            return new string[] { "Economy", "Improve Tax Collection" };
        }
        public override string GetPlayerActionCategory(Entity context)
        {
            // With a context entity the action is filed under the Subject category; without one,
            // the base category applies.
            if (context != null)
            {
                return "Subject";
            }
            else
            {
                return base.GetPlayerActionCategory(context);
            }
        }

        public override VisibleValidity IsValid(LazyText invalidReason)
        {
            // The base checks run first, and any non-Valid result is returned unchanged.
            var visibility = base.IsValid(invalidReason);
            if (visibility != VisibleValidity.Valid)
            {
                return visibility;
            }

            // When the target is not a direct vassal, the action stays visible but is invalid.
            if (!CoreDom.Traversal.IsMaster(this.House, this.TargetHouse))
            {

                // invalidReason is optional, so callers passing null receive only the validity
                // value.
                if (invalidReason != null)
                {
                    invalidReason.Append(this.TargetHouse, " is not a direct vassal of ", this.House);
                }
                return VisibleValidity.InvalidShow;
            }
            return VisibleValidity.Valid;
        }

        protected override IAssignmentUtility GetUtility()
        {
            return new ImproveTaxUtility(this);
        }

        /// <summary>
        /// Appends a description of the effect when the assignment gets the specified level of effectiveness
        /// </summary>
        public override void AppendEffectDescription(LazyText text, TextContext context, float atEffectiveness)
        {
            // E.g. an effectiveness of 60 appends +30%.
            text.AppendColorCodedSigned(CalculateBonus(atEffectiveness), suffix: "%");   // Bonus = 0% - 50%
            text.Append(" Bonus to Tax Collected from ", this.TargetHouse);
        }

        /// <summary>
        /// Appends a description of the effect when the assignment gets the best level of effectiveness
        /// </summary>
        public override void AppendEffectDescription(LazyText text, TextContext context)
        {
            // Shows the full range, from effectiveness 0 up to 100.
            text.AppendColorCodedSigned(CalculateBonus(0f), suffix: "%").AppendPositive(" to ").AppendColorCodedSigned(CalculateBonus(100f), suffix: "%");   // Bonus = 0% - 50%
            text.Append(" Bonus to Tax Collected from ", this.TargetHouse);
        }

        protected override void DoSpecific()
        {
            base.DoSpecific();
            // Each start of the assignment adds one effect to the target.
            TargetHouse.Get<EntityFlags>().AddFlagEffect(ImproveTaxFlagEffect.Get(Game, this));
        }

        protected override void StopSpecific()
        {
            base.StopSpecific();
            // Removes every ImproveTaxFlagEffect on the target, not only the one this assignment
            // added.
            TargetHouse.Get<EntityFlags>().RemoveAllFlagEffects<ImproveTaxFlagEffect>();
        }

        private float CalculateBonus(float atEffectiveness)
        {
            // The mapping is linear at half the effectiveness value, so 0 gives 0 and 100 gives
            // 50.
            return atEffectiveness * 0.5f;
        }

        private class ImproveTaxUtility : AssignmentUtility<ImproveTaxAssignment>
        {
            public ImproveTaxUtility(ImproveTaxAssignment assignment) : base(assignment) { }

            protected override float GetUtilityAtMaxEffectiveness()
            {
                float utility = 0f;

                var coreDom = Assignment.Game.Domains.Get<CoreDom>();

                // The pooled lists are released when the using blocks end, so both counts must be
                // read inside them.
                using (PooledList<StarSystem> houseSystems = coreDom.Traversal.GetSystems(Assignment.House.GetDomain()))
                using (PooledList<StarSystem> targetSystems = coreDom.Traversal.GetSystems(Assignment.TargetHouse.GetDomain()))
                {
                    // Divides the target's system count by the house's count minus one. E.g. a
                    // house domain of 11 systems and a target with 4 gives 4 / 10 = 0.4.
                    utility = (float)targetSystems.Count / (float)(houseSystems.Count - 1);

                    if (Assignment.TargetHouse.HomeSystem != null)
                    {
                        var economy = Assignment.TargetHouse.HomeSystem.Get<Engine.EconomySys.StarEconomy>();
                        if (economy != null)
                        {
                            // E.g. infrastructure level 6 adds 6 / 15 * 0.05 = 0.02, giving 0.42
                            // in the example above. A target with no home system or no StarEconomy
                            // gets no infrastructure term.
                            utility += (((float)economy.InfrastructureLevel / 15f) * 0.05f);    // 5% bonus utility from house home system's infrastructure
                        }
                    }
                }
                return utility;
            }
        }

        private class ImproveTaxFlagEffect : TaxCollectedFromHouseBonusFlagEffect, Telmetra.StarDynasties.Engine.Configuration.IAutomaticallyInitializedType
        {
            /// <summary>
            /// The config is registered in the static constructor under its own config name.
            /// </summary>
            static EffectConfig FixedConfig = new EffectConfig("Economy.ImproveTaxFlagEffectConfig", "Improving Tax Efficiency", 0f);
            static ImproveTaxFlagEffect()
            {
                Parameters.Add(FixedConfig.ConfigName, FixedConfig);
            }

            public static ImproveTaxFlagEffect Get(Game game, ImproveTaxAssignment assignment)
            {
                // Pooled like the assignment, so Get must fully reinitialize each reused effect.
                ImproveTaxFlagEffect flsgEffect = Memory.DisposablePooledObject.Get<ImproveTaxFlagEffect>(() => new ImproveTaxFlagEffect(), 128);
                flsgEffect.InitializeSimpleFlagEffect(game, FixedConfig, assignment.TargetHouse);
                // Stored so that GetAmount can read the assignment's live effectiveness.
                flsgEffect.Assignment = assignment;
                return flsgEffect;
            }

            /// <summary>
            /// Marked persistable so the effect keeps its link to the assignment when game state is
            /// saved.
            /// </summary>
            [PersistableField]
            private ImproveTaxAssignment Assignment;

            public override float GetAmount()
            {
                // Recomputed on every call, so the bonus follows the assignment's effectiveness as
                // it changes instead of being fixed when the effect was added.
                return Assignment.CalculateBonus(Assignment.CalculateEffectiveness(null, ""));
            }
        }
    }
}
