/*
 * Defines an assignment on a star system that, while running, places a HideFleetFlagEffect on the
 * assigning house's flags to change the chance of losing surprise when that system joins the
 * house's fleet. It is valid only where the house rules the system or is a direct or indirect
 * master of its ruler. PreTickSpecific adds the effect while SunkDurationCost is zero. The effect
 * reports zero until SunkDurationCost is nonzero, and after that the rounded bonus for the current
 * effectiveness. StopSpecific removes the house's effects for this system.
 */
using System;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.Surprise;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core.Components;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Military.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Assignments
{
    /*--------------------Description---------------------
		Grant Chance to deny opponents from anticipating a surprise attack
	*/
    class HideFleetAssignment : AssignmentOnSystem
    {
        public static HideFleetAssignment Get(Game game,
            HideFleetAssignmentFactory factory, House house, StarSystem targetSystem)
        {
            // All state comes from InitializeAssignmentOnSystem, since this type declares no
            // fields of its own.
            HideFleetAssignment AllianceAssignment =
                DisposablePooledObject.Get(() => { return new HideFleetAssignment(); });

            AllianceAssignment.InitializeAssignmentOnSystem(
                game, "Military.HideFleetAssignment",
                factory,
                house,
                targetSystem);
            return AllianceAssignment;
        }

        /// <summary>
        /// Private, so instances are created only through Get and the pool.
        /// </summary>
        private HideFleetAssignment()
        {
        }

        public override string[] GetPlayerActionHierarchy()
        {
            return new[] { "Military and War", "Hide Fleet Movements" };
        }

        public override string GetPlayerActionCategory(Entity context)
        {
            if (context is StarSystem)
            {
                return "Military";
            }

            return base.GetPlayerActionCategory(context);
        }

        public override void AppendEffectDescription(LazyText text, TextContext context, float atEffectiveness)
        {
            // With SunkDurationCost at zero, the value is shown on its own; otherwise it carries
            // the next-turn prefix. At effectiveness 100 the value is -40%.
            if (SunkDurationCost == 0)
                text.AppendInverseColorCodedSigned(HideFleetFlagEffect.CalculateBonus(atEffectiveness), 0, "%").Append(" Chance of Losing Surprise when ", TargetSystem, " joins your fleet");
            else
                text.Append("From the next turn: ").AppendInverseColorCodedSigned(HideFleetFlagEffect.CalculateBonus(atEffectiveness), 0, "%").Append(" Chance of Losing Surprise when ", TargetSystem, " joins your fleet");
        }

        public override void AppendEffectDescription(LazyText text, TextContext context)
        {
            // Shows the full range, from CalculateBonus(0) = 0% to CalculateBonus(100) = -40%.
            text.Append("From the next turn: ").AppendInverseColorCodedSigned(HideFleetFlagEffect.CalculateBonus(0), 0, "%").Append(" to ")
              .AppendInverseColorCodedSigned(HideFleetFlagEffect.CalculateBonus(100), 0, "%").Append(" Chance of Losing Surprise when ", TargetSystem, " joins your fleet");
        }

        public override VisibleValidity IsValid(LazyText invalidReason)
        {
            VisibleValidity visibleValidity = base.IsValid(invalidReason);

            if (visibleValidity != VisibleValidity.Valid)
                return visibleValidity;

            // A house passes if it rules the system or is a direct or indirect master of the
            // ruler; otherwise the method returns InvalidShow and appends the reason when a buffer
            // is given.
            if (House != TargetSystem.RulingHouse)
            {
                if (!Game.Domains.Get<Core.CoreDom>().Traversal.IsDirectOrIndirectMaster(House, TargetSystem.RulingHouse))
                {
                    if (invalidReason != null)
                        invalidReason.Append(TargetSystem, " is not part of ", House, "'s territory");
                    return VisibleValidity.InvalidShow;
                }
            }

            return VisibleValidity.Valid;
        }

        protected override IAssignmentUtility GetUtility()
        {
            return new HideFleetUtility(this);
        }

        protected override bool PreTickSpecific()
        {
            // The effect is added only on ticks where SunkDurationCost is zero; the effect then
            // reads SunkDurationCost itself to choose its amount.
            if (SunkDurationCost == 0)
            {
                EntityFlags flags = House.Get<EntityFlags>();
                flags.AddFlagEffect(HideFleetFlagEffect.Get(Game, this));
            }
            return true;
        }

        protected override void StopSpecific()
        {
            base.StopSpecific();

            // A null flags component means there is nothing to remove.
            EntityFlags flags = House.Get<EntityFlags>();

            if (flags == null)
                return;

            using (PooledList<HideFleetFlagEffect> existingFlagEffects =
              flags.GetAllFlagEffects<HideFleetFlagEffect>())
            {
                for (int i = 0; i < existingFlagEffects.Count; ++i)
                {
                    // Effects are matched by system rather than by assignment, so every
                    // HideFleetFlagEffect on the house for this system is removed, whichever
                    // assignment added it.
                    if (existingFlagEffects[i].TargetSystem == TargetSystem)
                        flags.RemoveFlagEffect(existingFlagEffects[i]);
                }
            }
        }

        #region Utility
        class HideFleetUtility : AssignmentUtility<HideFleetAssignment>
        {
            public HideFleetUtility(HideFleetAssignment assignment)
              : base(assignment)
            {
            }

            protected override float GetUtilityAtMaxEffectiveness()
            {
                // A house that is not leading gets DefaultInProgressBias without any war check.
                if (!Assignment.House.IsLeading())
                    return DefaultInProgressBias;

                float PWC = 0f;
                Faction faction = Assignment.House.GetFaction();
                if (faction != null)
                {
                    FactionWars factionWars = faction.Get<FactionWars>();
                    if (factionWars != null)
                    {
                        // An archon house reads its league's combat map; any other house reads its
                        // faction's.
                        CombatMap combatInfo =
                          Assignment.House.IsArchon() ?
                          (CombatMap)Assignment.House.GetLeague().Get<LeagueCombatMap>() :
                          (CombatMap)faction.Get<FactionCombatMap>();

                        if (combatInfo != null)
                        {
                            StarProximity targetProximity = Assignment.TargetSystem.Get<StarProximity>();

                            // PWC is overwritten for each nearby system of a faction considered at
                            // war, so the last such system in list order sets the result; if there
                            // is none, the result stays 0.
                            for (int i = 0; i < targetProximity.NearbySystemList.Count; ++i)
                            {
                                Faction enemyFaction = targetProximity.NearbySystemList[i].Faction;
                                if (enemyFaction != null && factionWars.IsConsideredAtWarWith(enemyFaction))
                                {
                                    PWC = ExtraMath.LinearMap(combatInfo.GetAttack(targetProximity.NearbySystemList[i]).PWC, 0, .5f, 1, 0, .5f, 1);
                                }
                            }
                        }
                    }
                }
                return PWC;
            }
        }
        #endregion
        #region Parameters

        class HideFleetFlagEffect : AttackerSurpriseModifierFlagEffect,
          IAutomaticallyInitializedType
        {
            /// <summary>
            /// The config name is also the key that the static constructor registers in Parameters.
            /// </summary>
            static readonly EffectConfig DefaultConfig = new EffectConfig(
                "Military.HideFleetAssignment.CombatSurprise",
                "Hiding Fleet Movement",
                0
                );



            [PersistableField]
            HideFleetAssignment Assignment;

            /// <summary>
            /// Runs once for the type, before its first use, registering the default config.
            /// </summary>
            static HideFleetFlagEffect()
            {
                Parameters.Add(DefaultConfig.ConfigName, DefaultConfig);
            }

            public static HideFleetFlagEffect Get(Game game,
              HideFleetAssignment assignment)
            {
                HideFleetFlagEffect flagEffect =
                  DisposablePooledObject.Get(() => { return new HideFleetFlagEffect(); });

                // The effect takes the house and system from the assignment; StopSpecific matches
                // on this TargetSystem.
                flagEffect.InitializeAttackerSurpriseModifierFlagEffect(
                  game, DefaultConfig, assignment.House, assignment.TargetSystem);

                // Kept and persisted so that GetAmount reads the live SunkDurationCost and
                // effectiveness each time it is called.
                flagEffect.Assignment = assignment;

                return flagEffect;
            }

            public static float CalculateBonus(float atEffectiveness)
            {
                // Linear in effectiveness: 50 gives -20 and 100 gives -40.
                return atEffectiveness * -.4f;
            }

            private HideFleetFlagEffect()
            {
            }

            public override float GetAmount()
            {
                // Reports 0 while SunkDurationCost is zero; otherwise an effectiveness of 63 gives
                // -25.2, which rounds to -25.
                if (Assignment.SunkDurationCost == 0)
                    return 0f;
                else
                    return (float)Math.Round(CalculateBonus(Assignment.CalculateEffectiveness(null)));
            }
        }



            #endregion
        }
    }
