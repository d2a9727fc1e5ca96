/*
 * Assignment on a star system that raises the military replenish rate there while it runs.
 * Starting it attaches a flag effect to the system's EntityFlags; the effect keeps a reference to
 * the assignment and computes its bonus afresh from the assignment's current effectiveness each
 * time it is read. Stopping it removes every effect of that type the same house holds on the
 * system. The bonus is half the effectiveness, in percentage points, and the effect reports it as
 * a fraction. AI utility weighs how central the system is to the house, how the ruler's fleet
 * strength compares with what the system can support, and, for leading houses, the predicted
 * threat to it.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Military.Assignments
{
    using Telmetra.StarDynasties.Engine.Memory;
    using Telmetra.StarDynasties.Engine.Persistence;
    using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
    using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;
    using Telmetra.StarDynasties.Engine.Simulation.Core;
    using Telmetra.StarDynasties.Engine.Simulation.Flags;
    using Telmetra.StarDynasties.Engine.Simulation.Military.Components;
    using Telmetra.StarDynasties.Engine.Simulation.Military.Creator;
    using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
    using Telmetra.StarDynasties.Engine.Text;
    using Telmetra.StarDynasties.Engine.Utility;

    using System;
    using DomainComponentModel;

    internal class RebuildFleetAssignment : AssignmentOnSystem
    {
        /// <summary>
        /// The constructor is private, so this pooled get-and-initialize path is the only way to
        /// create one; a reused instance is re-initialized here.
        /// </summary>
        public static RebuildFleetAssignment Get(Game game, RebuildFleetAssignmentFactory factory, House house, StarSystem targetSystem)
        {
            RebuildFleetAssignment assignment = DisposablePooledObject.Get(() => new RebuildFleetAssignment());
            assignment.InitializeAssignmentOnSystem(game, "Military.RebuildFleetAssignment", factory, house, targetSystem);

            return assignment;
        }

        private RebuildFleetAssignment()
        {
        }

        public override string[] GetPlayerActionHierarchy()
        {
            return new string[]
            {
                "Military and War",
                "Rebuild Fleet",
            };
        }

        public override string GetPlayerActionCategory(Entity context)
        {
            // A star system context is filed under "Military"; every other context falls back to
            // the base category.
            if (context is StarSystem)
            {
                return "Military";
            }

            return base.GetPlayerActionCategory(context);
        }

        protected override IAssignmentUtility GetUtility()
        {
            return new RebuildFleetUtility(this);
        }

        public override void AppendEffectDescription(LazyText text, TextContext context, float atEffectiveness)
        {
            // At 60 effectiveness the bonus is 60 × 0.5 = 30, shown as a signed, colour-coded
            // "30%" at the target system.
            text.AppendColorCodedSigned((int)Math.Round(CalculateBonus(atEffectiveness)), suffix: "%").Append(" Military Replenish Rate at ", TargetSystem);
        }

        public override void AppendEffectDescription(LazyText text, TextContext context)
        {
            // Shows the full range, from effectiveness 0 (0%) to 100 (50%).
            text.AppendColorCodedSigned((int)Math.Round(CalculateBonus(0f)), suffix: "%").Append(" to ")
                .AppendColorCodedSigned((int)Math.Round(CalculateBonus(100)), suffix: "%").Append(" Military Replenish Rate at ", TargetSystem);
        }

        protected override void DoSpecific()
        {
            base.DoSpecific();
            // Each call adds one new effect, which holds this assignment until the effect is
            // released.
            TargetSystem.Get<EntityFlags>().AddFlagEffect(RebuildFleetAssignmentFlagEffect.Get(this));
        }

        protected override void StopSpecific()
        {
            base.StopSpecific();
            EntityFlags flags = TargetSystem.Get<EntityFlags>();
            // Removes every effect of this type whose House matches this assignment's house, not
            // only the one this instance added.
            using (var existing = flags.GetAllFlagEffects<RebuildFleetAssignmentFlagEffect>())
            {
                for (int i = 0; i < existing.Count; i++)
                {
                    if (existing[i].House == House)
                    {
                        flags.RemoveFlagEffect(existing[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Effectiveness is on a 0–100 scale here, so the bonus runs from 0 to 50 percentage
        /// points.
        /// </summary>
        private float CalculateBonus(float atEffectiveness)
        {
            return atEffectiveness * 0.5f;
        }

        /// <summary>
        /// Same rule as above but using the assignment's live effectiveness.
        /// </summary>
        private float CalculateBonus()
        {
            return CalculateEffectiveness() * 0.5f;
        }

        private class RebuildFleetAssignmentFlagEffect : DisposablePooledObject, IReplenishRateBonusFlagEffect
        {
            [PersistableField]
            private RebuildFleetAssignment Assignment;

            public static RebuildFleetAssignmentFlagEffect Get(RebuildFleetAssignment assignment)
            {
                RebuildFleetAssignmentFlagEffect flagEfect = DisposablePooledObject.Get(() => new RebuildFleetAssignmentFlagEffect());
                flagEfect.Assignment = assignment;

                return flagEfect;
            }

            /// <summary>
            /// Read on demand, so effectiveness changes show up without re-adding the effect:
            /// effectiveness 80 gives 40, reported as 0.4.
            /// </summary>
            public float Bonus => Assignment.CalculateBonus() / 100f;
            public House House => Assignment.House;

            private RebuildFleetAssignmentFlagEffect()
            {
            }

            protected override void OnRelease()
            {
                // Clears the back-reference so a pooled effect waiting for reuse does not keep the
                // assignment alive.
                this.Assignment = null;
            }

            public LazyText GetDescription()
            {
                return LazyText.Empty;
            }

            public void Added()
            {
            }

            public void Removed()
            {
            }
        }

        private class RebuildFleetUtility : AssignmentUtility<RebuildFleetAssignment>
        {
            public RebuildFleetUtility(RebuildFleetAssignment assignment)
                : base(assignment)
            {
            }

            /// <summary>
            /// Starts at 1 for the house's home system, 0.75 for a system of the house's own
            /// faction and 0.5 otherwise, then scales that by fleet strength and, for leading
            /// houses, by threat.
            /// </summary>
            protected override float GetUtilityAtMaxEffectiveness()
            {
                float baseUtility;
                if (Assignment.House.HomeSystem == Assignment.TargetSystem)
                {
                    baseUtility = 1f;
                }
                else if (Assignment.House.GetFaction() == Assignment.TargetSystem.Faction)
                {
                    baseUtility = 0.75f;
                }
                else
                {
                    baseUtility = 0.5f;
                }

                // The fleet check uses the system's ruling house, which may differ from the
                // assignment's house, and is skipped when the ruler, its HouseMilitary or the
                // system's StarMilitary is missing.
                House domainRuler = Assignment.TargetSystem.RulingHouse;
                if (domainRuler != null)
                {
                    HouseMilitary militaryDom = domainRuler.Get<HouseMilitary>();
                    if (militaryDom != null)
                    {
                        StarMilitary starMilitaryDom = Assignment.TargetSystem.Get<StarMilitary>();
                        if (starMilitaryDom != null)
                        {
                            // Ruler's total strength over the maximum this system supports: 60
                            // against 120 gives 0.5, which LinearMapClamp then turns into the
                            // multiplier.
                            float fleetStrengthPercentage = militaryDom.Strength.Total / starMilitaryDom.CalculateMaxSupported().Total;
                            baseUtility *= ExtraMath.LinearMapClamp(fleetStrengthPercentage, 0f, 0.75f, 1f, 1f, 0.5f, 0f);
                        }
                    }
                }

                if (Assignment.House.IsLeading())
                {
                    // Archons read threat from their league's combat map; other leading houses
                    // read it from their faction's.
                    CombatMap threat = Assignment.House.IsArchon()
                        ? Assignment.House.GetLeague().Get<LeagueCombatMap>()
                        : Assignment.House.GetFaction().Get<FactionCombatMap>();
                    
                    var prediction = threat.GetLeastFavourableAttackFrom(null, null, Assignment.TargetSystem);
                    // The PWC of the least favourable attack on the target system feeds an
                    // unclamped LinearMap, unlike the clamped mapping used for fleet strength.
                    baseUtility *= ExtraMath.LinearMap(prediction.PWC, 0f, 0.5f, 1f, 1f, 0.75f, 0f);
                }

                return baseUtility;
            }
        }


    }
}
