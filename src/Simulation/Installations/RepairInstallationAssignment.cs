using log4net;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Steam;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using Installation = Telmetra.StarDynasties.Engine.Simulation.Installations.Installation;
using InstallationState = Telmetra.StarDynasties.Engine.Simulation.Installations.InstallationState;
using StarInstallations = Telmetra.StarDynasties.Engine.Simulation.Installations.StarInstallations;

namespace Telmetra.StarDynasties.Engine.Simulation.Installations {
	/// <summary>
	/// Represents citizens repairing a <see cref="Installation"/> in a <see cref="StarSystem"/>.
	/// </summary>
	internal class RepairInstallationAssignment : AssignmentOnSystem {
		/// <summary>
		/// Returns a new instance or one from the pool.
		/// </summary>
		/// <param name="game"></param>
		/// <param name="factory"></param>
		/// <param name="house"></param>
		/// <param name="targetSystem"></param>
		/// <param name="installation"></param>
		/// <returns></returns>
		public static RepairInstallationAssignment Get(Game game, RepairInstallationAssignmentFactory factory, House house, StarSystem targetSystem, Installation installation) {
			// Instances are reused from a pool, so every field set here must be reset in
			// OnRelease, or a recycled assignment would keep the previous installation.
			RepairInstallationAssignment result = DisposablePooledObject.Get<RepairInstallationAssignment>(delegate() { return new RepairInstallationAssignment(); }, 128);
			result.InitializeAssignmentOnSystem(game, "Installations.RepairInstallationAssignment", factory, house, targetSystem);
			result.Installation = installation;
			return result;
		}

		/// <summary>
		/// The <see cref="Installation"/> being repaired.
		/// </summary>
		[PersistableProperty]
		public Installation Installation { get; private set; }

        /// <summary>
        /// Repair time grows with installation cost: Small 100, Medium 150, Large 200, Exorbitant
        /// 300. A factory-level instance with no installation falls back to the factory duration.
        /// </summary>
        public override float Duration {
            get {
                if (Installation == null)
                    return Factory.Duration;
                else {
                    switch (Installation.Cost) {
                        case InstallationCost.Small:
                            return 100;
                        case InstallationCost.Medium:
                            return 150;
                        case InstallationCost.Large:
                            return 200;
                        case InstallationCost.Exorbitant:
                            return 300;
                        default:
                            // Any InstallationCost value added later must get a case here, or
                            // reading Duration throws.
                            throw new InvalidOperationException("Unknown installation cost.");
                    }
                }
            }
        }

		/// <summary>
		/// Used by pool, call Get() to create instances.
		/// </summary>
		private RepairInstallationAssignment() { }

		/// <summary>
		/// Called when this object is released (or removed from the object pool).
		/// </summary>
		protected override void OnRelease() {
			base.OnRelease();
			// Clears the reference so a pooled instance does not keep the installation alive or
			// carry it into its next use.
			Installation = null;
		}

		/// <summary>
		/// Returns a utility object for this assignment.
		/// </summary>
		/// <returns></returns>
		protected override IAssignmentUtility GetUtility() {
			return new RepairInstallationUtility(this);
		}

		/// <summary>
		/// Section 5.2.
		/// </summary>
		/// <param name="textDictionary"></param>
		public override void Populate(Dictionary<string, object> textDictionary) {
			base.Populate(textDictionary);
			textDictionary["Installation"] = Installation;
		}

		/// <summary>
		/// The cost to start this action now.
		/// </summary>
		/// <returns></returns>
		public override Cost GetCost() {
			// Repair money is added on top of the base start cost. With no installation set, only
			// the base cost applies.
			return base.GetCost() + (Installation == null ? Cost.Free : Installation.RepairMoneyCost);
		}

		/// <summary>
		/// Returns the hierarchy that this action should appear in on the player's choices.
		/// </summary>
		/// <returns></returns>
		public override string[] GetPlayerActionHierarchy() {
			return new string[] { Parameters.GetString("Actions.Hierarchy.Economy"), Parameters.GetString("Actions.Hierarchy.Economy.ImproveInfra") };
		}

		/// <summary>
		/// Returns which main category the player action should appear on given the <paramref name="context"/>. See the <see cref="PlayerActionCategoryParameterDictonary"/>.
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		public override string GetPlayerActionCategory(Entity context) {
			// Non-player characters are listed under the subject category. Everything else uses
			// the base category.
			Character character = context as Character;
			if (character != null && !character.IsPlayerCharacter())
				return Parameters.GetString("Actions.Category.Subject");
			return base.GetPlayerActionCategory(context);
		}

		/// <summary>
		/// 5.3
		/// </summary>
		/// <returns></returns>
		public override VisibleValidity IsValid(LazyText invalidReason) {
			VisibleValidity result = base.IsValid(invalidReason);
			if (result != VisibleValidity.Valid)
				return result;

			// The economy check runs before the installation checks, so an economy refusal is
			// reported first.
			result = Game.Domains.Get<EconomyDom>().CanEconomyBeInvestedIn(House.GetCurrentHead(), TargetSystem, invalidReason);
			if (result != VisibleValidity.Valid)
				return result;

			// Installation is dereferenced without a null check, so IsValid must only be called on
			// instances created with an installation.
			if (Installation.State == InstallationState.Functional) {
				if (invalidReason != null)
					invalidReason.Append(Parameters.GetString("Installations.RepairInstallationAssignment.Invalid.AlreadyRepaired"));
				return VisibleValidity.InvalidShow;
			} else if (Installation.State == InstallationState.UnderRepair) {
				// Only the UnderRepair branch reads CurrentRepairInstallation, so it can name the
				// house already doing the repair.
				if (invalidReason != null)
					Game.ParsingManager.AppendParsedTextByKey("Installations.RepairInstallationAssignment.Invalid.AlreadyUnderRepair", "House", Installation.CurrentRepairInstallation.House, invalidReason);
				return VisibleValidity.InvalidShow;
			}
			return VisibleValidity.Valid;
		}

		/// <summary>
		/// See <see cref="Assignment.IsSameAssignment(Assignment)"/>.
		/// </summary>
		/// <param name="other">The assignment to test.</param>
		public override bool IsSameAssignment(Assignment other) {
			// The cast is safe only because the base comparison must already have rejected other
			// assignment types. Two repairs count as the same only when they target the same
			// installation.
			return base.IsSameAssignment(other) && (other as RepairInstallationAssignment).Installation == Installation;
		}

		/// <summary>
		/// Add text describing the effect of this assignment.
		/// </summary>
		/// <param name="text"></param>
		public override void AppendEffectDescription(LazyText text, TextContext context, float atEffectiveness) {
			LazyText effect = Game.GetText("Installations.RepairInstallationAssignment.Effect", "Installation", Installation, "TargetSystem", TargetSystem, "Effects", Installation.EffectsDescriptionShort);
			text.Append(effect);
		}

		/// <summary>
		/// Add text describing the effect of this assignment.
		/// </summary>
		/// <param name="text"></param>
		public override void AppendEffectDescription(LazyText text, TextContext context) {
			LazyText effect = Game.GetText("Installations.RepairInstallationAssignment.Effect", "Installation", Installation, "TargetSystem", TargetSystem, "Effects", Installation.EffectsDescriptionShort);
			text.Append(effect);
		}

        /// <summary>
        /// Base work runs first, then the repair is registered with the installations domain.
        /// StopSpecific and CompleteSpecific follow the same order.
        /// </summary>
        protected override void DoSpecific() {
            base.DoSpecific();
            Game.Domains.Get<InstallationsDom>().RepairAbandon.StartRepairAssignment(this);
        }
        protected override void StopSpecific() {
            base.StopSpecific();
            Game.Domains.Get<InstallationsDom>().RepairAbandon.StopRepairAssignment(this);
        }

		/// <summary>
		/// What happens when this assignment succeeds.
		/// </summary>
		protected override void CompleteSpecific() {
			base.CompleteSpecific();
			if (House.IsPlayerHouse())
				Game.UnlockAchievement(SteamAchievementKey.RepairInstallation);
            // The achievement is granted before the domain completes the repair, and only for the
            // player's house.
            Game.Domains.Get<InstallationsDom>().RepairAbandon.CompleteRepairAssignment(this);
        }

		/// <summary>
		/// Singleton logging object.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(typeof(RepairInstallationAssignment));

		#region RepairInstallationUtility utility class

		/// <summary>
		/// Utility object to help with the internal AI.
		/// </summary>
		private class RepairInstallationUtility : AssignmentUtility<RepairInstallationAssignment> {
			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="assignment">Target assignment</param>
			public RepairInstallationUtility(RepairInstallationAssignment assignment) : base(assignment) { }

			/// <summary>
			/// Override to calculate utility.
			/// </summary>
			/// <returns></returns>
			protected override float GetUtilityAtMaxEffectiveness() {
				float baseUtility = 0.0f;

				Game game = Assignment.Game;
				CoreDom coreDom = game.Domains.Get<CoreDom>();
				EconomyDom economyDom = game.Domains.Get<EconomyDom>();

                // The local and ranged flags choose the base score. If neither flag is set, no
                // branch matches and baseUtility stays 0, so the final score is 0 and only
                // onlyInstallationDestroyedBonus is left, which is also multiplied away by the
                // zero.
                bool isLocal = Assignment.Installation.IsLocal;
                bool isRanged = Assignment.Installation.IsRanged;
                if (isLocal && !isRanged)
                {
                    // A local-only installation is worth most in the home system. It is worth 0.3
                    // for a wealth producer in a system ruled by a direct or indirect vassal, and
                    // DefaultInProgressBias otherwise.
                    if (Assignment.House.HomeSystem == Assignment.TargetSystem) {
                        baseUtility = 1.0f;
                    }
                    else if (Assignment.Installation.IsBaseWealthGenerating && coreDom.Traversal.IsDirectOrIndirectMaster(Assignment.House, Assignment.TargetSystem.RulingHouse))
                    {
                        baseUtility = 0.3f;
                    }
                    else
                    {
                        baseUtility = DefaultInProgressBias;
                    }
                }
                else if (!isLocal && isRanged)
                {
                    // A ranged-only installation scores 0.6 wherever it is, since its effect does
                    // not depend on the system it sits in.
                    baseUtility = 0.6f;
                }
                else if (isLocal && isRanged)
                {
                    // An installation that is both local and ranged ranks one step above
                    // local-only: 1.0 at home, 0.6 for a vassal's wealth producer, 0.3 otherwise.
                    if (Assignment.House.HomeSystem == Assignment.TargetSystem)
                    {
                        baseUtility = 1.0f;
                    }
                    else if (Assignment.Installation.IsBaseWealthGenerating && coreDom.Traversal.IsDirectOrIndirectMaster(Assignment.House, Assignment.TargetSystem.RulingHouse))
                    {
                        baseUtility = 0.6f;
                    }
                    else
                    {
                        baseUtility = 0.3f;
                    }
                }

				float approvalMultiplier = 1.0f;
				if (Assignment.House.HomeSystem != Assignment.TargetSystem) {
					RelationshipsDom relationshipDom = game.Domains.Get<RelationshipsDom>();
					KinshipDom kinshipDom = game.Domains.Get<KinshipDom>();

					House investingHouse = coreDom.Traversal.GetMaster(Assignment.TargetSystem.RulingHouse);
					Character target = Assignment.TargetSystem.GetCurrentRuler();
					Character investingHeadOfState = investingHouse.GetCurrentHead();
					// Approval in [-1, 1] becomes (1 + a) / 0.5 plus kinship, clamped to [0, 1].
					// For example, a = -0.75 with no kinship gives 0.5, and any a of -0.5 or
					// higher gives 1.
					approvalMultiplier = Math.Max(0, Math.Min(1, ((1.0f + relationshipDom.GetApprovalDirtyTowards(investingHeadOfState, target)) / 0.5f) + kinshipDom.CalculateAdjKinshipFactor(investingHeadOfState, target, false)));
					// When the system's overlord is not the acting house, the overlord's own
					// master's opinion also counts.
					if (investingHouse != Assignment.House) {
						Character investingMaster = coreDom.Traversal.GetMaster(investingHeadOfState);
						if (investingMaster != null) {
							// Lerp maps the first factor from [0, 1] into [0.7, 1], so a poor
							// opinion at the first level can cut the score by at most 30% before
							// the second factor is applied.
							approvalMultiplier = ExtraMath.Lerp(0.7f, 1f, approvalMultiplier);
							approvalMultiplier *= Math.Max(0, Math.Min(1, ((1 + relationshipDom.GetApprovalDirtyTowards(investingMaster, investingHeadOfState)) / 0.5f) + kinshipDom.CalculateAdjKinshipFactor(investingMaster, investingHeadOfState, false)));
						}
					}
				}

				float moneyMultiplier = 1.0f;
                var installations = Assignment.TargetSystem.Get<StarInstallations>();

				// The money check is skipped only for a home system that has at most one
				// installation.
				if (Assignment.House.HomeSystem != Assignment.TargetSystem || installations.InstallationList.Count > 1) {
					Character character = Assignment.House.GetCurrentHead();
					float money = character.Get<CharacterEconomy>().Wealth;
					float prudMoney = economyDom.GetMoneyPrudencyPoint(character);
					// Below the prudency point the multiplier falls sharply. For example, wealth
					// 50 against a prudency point of 100 gives 0.5 × 0.25 = 0.125. Any shortfall
					// at all caps it at 0.25.
					if (prudMoney > money)
						moneyMultiplier = money / prudMoney * 0.25f;
				}



                //Repair later instead of immediately if installation is the only installation in the system and it is destroyed. This allows for possibility of takeover of system.
                float onlyInstallationDestroyedBonus = installations.NumFunctionalOrUnderRepairInstallations == 1 ? 0.2f : 0;

				// The bonus is added before the multipliers, so zero approval or zero money still
				// drives the result to 0.
				return (baseUtility + onlyInstallationDestroyedBonus) * approvalMultiplier * moneyMultiplier; ;
			}

			/// <summary>
			/// Singleton logging object.
			/// </summary>
			private static readonly ILog Log = LogManager.GetLogger(typeof(RepairInstallationUtility));
		}
		#endregion
	}
}
