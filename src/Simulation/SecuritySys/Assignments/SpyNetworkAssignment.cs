/*
 * Implements the spy network assignment, in which a house places an assignee on a ruled star
 * system. The factory lists candidate systems for AI houses and for the player, and
 * SpyNetworkAssignment.Get hands out pooled, initialized instances. DoSpecific attaches a
 * SpyNetworkFlagEffect that modifies defender surprise, and StopSpecific removes it. While the
 * assignment runs, PreTickSpecific rolls each tick to let the assignee discover secrets of
 * characters hosted by the target's ruling house. Both effects grow with the assignment's
 * effectiveness, and SpyNetworkUtility estimates its value for the AI from location and the heads'
 * approval.
 */
using System;
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.Surprise;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Assignments
{
	internal class SpyNetworkAssignmentFactory : AssignmentOnSystemFactory
	{
		private VisibilityDom VisibilityDom;

		public SpyNetworkAssignmentFactory(Game game)
			: base(game, "Security.SpyNetworkAssignmentFactory", HouseRole.Security, typeof(SpyNetworkAssignment), "Security.SpyNetworkAssignment.Title.StarSystem")
		{
			IsLocationSensitive = true;
			IsOpposedByTargetLocationSecurity = true;
			IconID = "assignment_spynetwork";
			UpdateImageKey = "intrigue";
			this.AdditionalStartCost = Cost.Money_Trivial;
			this.TutorialLock = TutorialLock.SecretAssignments;
			VisibilityDom = Game.Domains.Get<VisibilityDom>();
		}

		public override void AppendEffectDescription(LazyText text, TextContext context)
		{
			text.Append("Penalty to enemy's ability in maintaining surprise when a chosen system joins their fleet.");
			text.Append(Environment.NewLine + "Gives us a chance to discover secrets of members and guests of the ruling house of that system.");
		}

		/// <summary>
		/// Builds the AI candidate list from the systems under the house's domain minus its home
		/// system, plus nearby ruled systems and the capitals of nearby factions and of nearby
		/// leagues' master factions. Capitals are added only if not already present. Every
		/// candidate must have a ruling house.
		/// </summary>
		public override void AppendUnassignedFilteredAI(House house, IList<Assignment> list)
		{
			var home = house.GetDomain();
			using (var systemList = CoreDom.Traversal.GetSystems(home))
			{
				systemList.Remove(house.HomeSystem);
				var checker = home.Get<IProximityChecker>();

				for (int i = 0; i < checker.NearbySystemList.Count; i++)
				{
					if (checker.NearbySystemList[i].RulingHouse != null)
						systemList.Add(checker.NearbySystemList[i]);
				}
				for (int i = 0; i < checker.NearbyFactionList.Count; i++)
				{
					var capital = checker.NearbyFactionList[i].CapitalSystem;
					if (capital != null && !systemList.Contains(capital))
						systemList.Add(capital);
				}
				for (int i = 0; i < checker.NearbyLeagueList.Count; i++)
				{
					var capital = checker.NearbyLeagueList[i].MasterFaction.CapitalSystem;
					if (capital != null && !systemList.Contains(capital))
						systemList.Add(capital);
				}

				for (int i = 0; i < systemList.Count; i++)
					if (systemList[i].RulingHouse != null)
						list.Add(SpyNetworkAssignment.Get(Game, this, house, systemList[i]));
			}
		}

		/// <summary>
		/// Offers the player every visible system that has a ruling house, except the player's own
		/// home system.
		/// </summary>
		public override void AppendUnassignedValidPlayer(IList<Assignment> list)
		{
			using (var visibleSystems = PooledList<StarSystem>.Get(MapDom.NumSystems))
			{
				VisibilityDom.GetVisibleSystems(visibleSystems);

				for (int i = 0; i < visibleSystems.Count; i++)
					if (visibleSystems[i] != Game.PlayerHouse.HomeSystem && visibleSystems[i].RulingHouse != null)
						list.Add(SpyNetworkAssignment.Get(Game, this, Game.PlayerHouse, visibleSystems[i]));
			}
		}

		public override void AppendUnassignedPlayer(Entity target, IList<Assignment> list)
		{
			var system = target as StarSystem;
			// Applies the same filters as AppendUnassignedValidPlayer to a single entity. Anything
			// that is not a StarSystem yields nothing.
			if (system != null && !system.IsPlayerHomeSystem() && system.RulingHouse != null && VisibilityDom.IsVisible(system))
				list.Add(SpyNetworkAssignment.Get(Game, this, Game.PlayerHouse, system));
		}

		/// <summary>
		/// In this assignee-driven variant the player picks the target system for a given
		/// character. GetAssignment then turns that choice into a pooled SpyNetworkAssignment for
		/// the player's house.
		/// </summary>
		public override ICharacterAction GetAssigneeDrivenPlayerAction(Character assignee)
		{
			return new SpyNetworkAssigneeAction(Game, this, assignee);
		}

		private class SpyNetworkAssigneeAction : AssigneePlayerActionOnSystem<SpyNetworkAssignmentFactory>
		{
			public SpyNetworkAssigneeAction(Game game, SpyNetworkAssignmentFactory factory, Character actor)
				: base(game, factory, actor)
			{
			}

			protected override AssignmentOnSystem GetAssignment(StarSystem targetSystem)
			{
				return SpyNetworkAssignment.Get(Game, Factory, Game.PlayerHouse, targetSystem);
			}
		}
	}

	internal class SpyNetworkAssignment : AssignmentOnSystem
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(SpyNetworkAssignment));
		/// <summary>
		/// Indexed by the difficulty's enum value and filled in the static constructor. The
		/// per-tick discovery chance is the reciprocal of an entry, so every difficulty needs a
		/// nonzero value here.
		/// </summary>
		private static readonly float[] SecretDiscoveryMTTHByDifficulty = new float[MemoryHelper.EnumLength<SecretDiscoveryDifficulty>()];

		static SpyNetworkAssignment()
		{
			SecretDiscoveryMTTHByDifficulty[(int)SecretDiscoveryDifficulty.Easy] = 40f;
			SecretDiscoveryMTTHByDifficulty[(int)SecretDiscoveryDifficulty.Medium] = 80f;
			SecretDiscoveryMTTHByDifficulty[(int)SecretDiscoveryDifficulty.Hard] = 160f;
			SecretDiscoveryMTTHByDifficulty[(int)SecretDiscoveryDifficulty.VeryHard] = 320f;
			// PreTickSpecific skips Never secrets, so this entry is read only through
			// GetProbOfDiscoveringSecretAtMaxEffectiveness, where it gives a near-zero chance.
			SecretDiscoveryMTTHByDifficulty[(int)SecretDiscoveryDifficulty.Never] = 1e+07f;
		}

		public static SpyNetworkAssignment Get(Game game, SpyNetworkAssignmentFactory factory, House house, StarSystem targetSystem)
		{
			// Instances come from a pool rather than the private constructor.
			// InitializeAssignmentOnSystem sets up each handed-out instance for this house and
			// target.
			var result = DisposablePooledObject.Get(() => new SpyNetworkAssignment(), 128);
			result.InitializeAssignmentOnSystem(game, "Security.SpyNetworkAssignment", factory, house, targetSystem);
			return result;
		}

		private SpyNetworkAssignment()
		{
		}

		public override string[] GetPlayerActionHierarchy()
		{
			return new[] { "Intrigue", "Spy Network" };
		}

		public override string GetPlayerActionCategory(Entity context)
		{
			if (context is StarSystem)
				return "Political";
			return base.GetPlayerActionCategory(context);
		}

		protected override IAssignmentUtility GetUtility()
		{
			return new SpyNetworkUtility(this);
		}

		public override void HandleEvent(Entity entity, HouseHomeSystemChangedEventArgs eventArgs)
		{
			base.HandleEvent(entity, eventArgs);

			// An active network stops when its target becomes the new home system reported by the
			// event. The factory's filters likewise never offer a home system as a target.
			if (State == AssignmentState.Active && TargetSystem == eventArgs.NewHomeSystem)
				Stop(false);
		}

		public override void AppendEffectDescription(LazyText text, TextContext context, float atEffectiveness)
		{
			text.AppendColorCodedSigned(SpyNetworkFlagEffect.CalculateBonus(atEffectiveness))
				.Append(" Chance of Enemy Losing Surprise when ", TargetSystem, " joins their fleet");
			text.Append(Environment.NewLine, "- Chance of Discovering Secrets of members and guests of ", TargetSystem.RulingHouse, ". Discovery checks get a ")
				.AppendColorCodedSigned(CalculateDiscoveryBonus(atEffectiveness)).Append(" bonus.");
		}

		public override void AppendEffectDescription(LazyText text, TextContext context)
		{
			// Without a concrete effectiveness, the description shows the range from effectiveness
			// 0 to 100: surprise from 0 to +25 and a discovery bonus from 0 to +400.
			text.AppendColorCodedSigned(SpyNetworkFlagEffect.CalculateBonus(0f)).Append(" to ").AppendColorCodedSigned(SpyNetworkFlagEffect.CalculateBonus(100f))
				.Append(" Chance of Enemy Losing Surprise when ", TargetSystem, " joins their fleet");
			text.Append(Environment.NewLine, "- Chance of Discovering Secrets of members and guests of ", TargetSystem.RulingHouse, ". Discovery checks get a ")
				.AppendColorCodedSigned(CalculateDiscoveryBonus(0f)).Append(" to ").AppendColorCodedSigned(CalculateDiscoveryBonus(100f)).Append(" bonus.");
		}

		protected override void DoSpecific()
		{
			base.DoSpecific();

			// The flag effect stays on the owning house until StopSpecific removes it by matching
			// the target system.
			House.Get<EntityFlags>().AddFlagEffect(SpyNetworkFlagEffect.Get(Game, this));
		}

		protected override bool PreTickSpecific()
		{
			// Returns false and rolls nothing when the base pre-tick fails, the target has no
			// ruling house, or that house lacks a HouseCore.
			if (base.PreTickSpecific() && TargetSystem.RulingHouse != null)
			{
				var host = TargetSystem.RulingHouse.Get<HouseCore>();
				if (host != null)
				{
					// Effectiveness is computed once per tick and shared by every roll below.
					float myEffectiveness = CalculateEffectiveness(null, "");

					for (int j = 0; j < host.HostedCharacterList.Count; j++)
					{
						var hosted = host.HostedCharacterList[j].Get<CharacterSecrets>();
						if (hosted != null)
						{
							for (int i = 0; i < hosted.SecretList.Count; i++)
							{
								var secret = hosted.SecretList[i];
								// Secrets the assignee already knows are skipped. Every other
								// secret gets its own independent roll, so several can be found in
								// one tick.
								if (secret.EffectiveDiscoveryDifficulty != SecretDiscoveryDifficulty.Never && !secret.AwareCharacterList.Contains(Assignee))
								{
									// Example: a Hard secret (entry 160) at effectiveness 25 gets
									// a bonus of 100, so its chance is 1/160 × 2 = 0.0125 per
									// tick.
									float chancePerTick = 1.0f / SecretDiscoveryMTTHByDifficulty[(int)(secret.EffectiveDiscoveryDifficulty)];
									chancePerTick *= 1 + (CalculateDiscoveryBonus(myEffectiveness) / 100);

									if (Game.Random.NextDouble() < chancePerTick)
									{
										// we discovered a secret!
										secret.SecurityDiscovery(Assignee);
									}
								}
							}
						}
					}
					return true;
				}
			}

			return false;
		}

		protected override void StopSpecific()
		{
			base.StopSpecific();

			// Only flag effects aimed at this assignment's target are removed, so the house's spy
			// networks on other systems keep their effects.
			var hFlags = House.Get<EntityFlags>();
			if (hFlags != null)
			{
				using (var effects = hFlags.GetAllFlagEffects<SpyNetworkFlagEffect>())
				{
					for (int i = 0; i < effects.Count; i++)
						if (effects[i].TargetSystem == TargetSystem)
							hFlags.RemoveFlagEffect(effects[i]);
				}
			}
		}

		private static float CalculateDiscoveryBonus(float atEffectiveness)
		{
			// Effectiveness 100 gives +400, which multiplies the base discovery chance by 5.
			return atEffectiveness * 4f;
		}

		/// <summary>
		/// Chance per tick that a network at full effectiveness discovers a secret of the given
		/// difficulty.
		/// </summary>
		public static float GetProbOfDiscoveringSecretAtMaxEffectiveness(SecretDiscoveryDifficulty difficulty)
		{
			// Mirrors the per-tick formula at effectiveness 100. An Easy secret gives (1 + 4) / 40
			// = 0.125, and a VeryHard one gives 5 / 320 ≈ 0.0156.
			return (1 + CalculateDiscoveryBonus(100f) / 100) / SecretDiscoveryMTTHByDifficulty[(int)difficulty];
		}

		private class SpyNetworkUtility : AssignmentUtility<SpyNetworkAssignment>
		{
			private static readonly ILog Log = LogManager.GetLogger(typeof(SpyNetworkUtility));

			public SpyNetworkUtility(SpyNetworkAssignment assignment)
				: base(assignment)
			{
			}

			/// <summary>
			/// Effectiveness starts at 0 and is set only by the location checks below. A leading
			/// house targeting a capital without a FactionPoliticsMap therefore stays at 0.
			/// </summary>
			protected override float GetUtilityAtMaxEffectiveness()
			{
				// we should take two things into consideration:
				// 1. our effectiveness in the target system: Leaders are more effective at their own systems than elsewhere
				// 2. Relationship between assignee and the target ruler: If our target system's ruler hates our character's
				//    House ruling head then it is pretty hard to exercise security over that place

				// Calculate #1
				float effectiveness = 0;
				if (Assignment.House.IsLeading())
				{
					if (Assignment.TargetSystem.IsCapitalSystem())
					{
						var map = Assignment.House.GetFaction().Get<FactionPoliticsMap>();
						if (map != null)
							effectiveness = ExtraMath.LinearMapClamp(map.GetHeuristic(Assignment.TargetSystem.Faction), -1, 1, 1, 0);
					}
					else if (Assignment.House.IsArchon())
					{
						// An archon judges nearness by its league's proximity, and other leading
						// houses by their faction's. Either way, a nearby target gives 0.5.
						var prox = Assignment.House.GetLeague().Get<LeagueProximity>();
						if (prox != null && prox.IsNearbyTo(Assignment.TargetSystem))
							effectiveness = 0.5f;
					} 
					else
					{
						var prox = Assignment.House.GetFaction().Get<FactionProximity>();
						if (prox != null && prox.IsNearbyTo(Assignment.TargetSystem))
							effectiveness = 0.5f;
					}
				}
				else
				{
					// A house that does not lead uses its home system's proximity. Failing that, a
					// master or vassal link between the two houses still gives 0.25.
					var prox = Assignment.House.HomeSystem.Get<StarProximity>();
					if (prox != null && prox.IsNearbyTo(Assignment.TargetSystem))
						effectiveness = 0.5f;
					else if (Assignment.Game.Domains.Get<CoreDom>().Traversal.IsEitherMasterOfOther(Assignment.House, Assignment.TargetSystem.RulingHouse))
						effectiveness = 0.25f;
					else
						effectiveness = 0.0f;
				}

				// Calculate #2
				var me = Assignment.House.GetCurrentHead();
				var them = Assignment.TargetSystem.GetCurrentRuler();
				// As in PreTickSpecific, a target that lost its ruling house gives nothing.
				if (them == null)
					return 0f;
				var relDom = Assignment.Game.Domains.Get<RelationshipsDom>();
				// Effectiveness is scaled by a factor taken from the head's adjusted approval of
				// the target ruler. Because this is a multiplication, a factor of 0 cancels any
				// location value found above.
				effectiveness *= ExtraMath.LinearMapClamp(relDom.GetAdjApprovalTowards(me, them), -1, 0, 1, 1, 0.9f, 0);

				return effectiveness;
			}
		}

		private class SpyNetworkFlagEffect : DefenderSurpriseModifierFlagEffect, IAutomaticallyInitializedType
		{
			private static readonly EffectConfig DefaultConfig = new EffectConfig("Security.SpyNetworkAssignment.CombatSurprise", "Spy Network", 0);

			[PersistableField]
			private SpyNetworkAssignment Assignment;

			public override bool IsVisibleToAttacker
			{
				get { return false; }
			}

			static SpyNetworkFlagEffect()
			{
				Parameters.Add(DefaultConfig.ConfigName, DefaultConfig);
			}

			public static SpyNetworkFlagEffect Get(Game game, SpyNetworkAssignment assignment)
			{
				var result = DisposablePooledObject.Get(() => new SpyNetworkFlagEffect(), 128);
				// The owning house is passed to the defender surprise initializer together with
				// the target system, which StopSpecific later matches on.
				result.InitializeDefenderSurpriseModifierFlagEffect(game, DefaultConfig, assignment.House, assignment.TargetSystem);
				result.Assignment = assignment;
				return result;
			}

			public static float CalculateBonus(float atEffectiveness)
			{
				return atEffectiveness * 0.25f;
			}

			private SpyNetworkFlagEffect()
			{
			}

			public override float GetAmount()
			{
				// The amount is recalculated from the live assignment on each call and rounded
				// with Math.Round's default to-even rule. For example, effectiveness 50 gives
				// 12.5, which rounds to 12.
				return (float)Math.Round(CalculateBonus(Assignment.CalculateEffectiveness(null, "")));
			}
		}
	}
}
