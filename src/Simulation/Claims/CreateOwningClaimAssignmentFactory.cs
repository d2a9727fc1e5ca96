/*
 * Configures the owning-claim assignment and produces candidate instances of it for AI houses, for
 * the player, and for an assignee-driven player action. The constructor fixes the Diplomacy role,
 * limits the assignment to leading houses, and sets a one-shot duration of 200, a trivial money
 * start cost and a tutorial lock. AI candidates cover unclaimed systems inside the house's domain
 * and unclaimed colonized systems nearby. Player candidates come from a selected colonized system,
 * and every instance is built through CreateOwningClaimAssignment.Get.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims
{
	class CreateOwningClaimAssignmentFactory
		:	AssignmentOnSystemFactory
	{
		#region Ctor

		public CreateOwningClaimAssignmentFactory(Game game)
			:	base(game, "Claims.CreateOwningClaimAssignmentFactory", HouseRole.Diplomacy, typeof(CreateOwningClaimAssignment), "Claims.CreateOwningClaimAssignment.Title.StarSystem")
		{
			MinimumHouseType = HouseType.Leading;
			IsLocationSensitive = true;
			IsOngoing = false;
			Duration = 200f;
			IconID = "assignment_acquireclaim";
			UpdateImageKey = "shadymeeting";

			AdditionalStartCost = Cost.Money_Trivial;
			TutorialLock = TutorialLock.AcquireClaimAssignment;
		}

		#endregion //Ctor

		public override void AppendEffectDescription(LazyText text, TextContext context)
		{
			text.Append(Game.PlayerCharacter.GetFaction(), " acquires a weak owning claim on a chosen nearby system");
		}

		#region Methods

		/// <summary>
		/// Only leading houses get candidates. Domain systems are not filtered by colonization, but
		/// nearby ones are, and in both groups systems that already have an owning claim of any
		/// strength are skipped.
		/// </summary>
		public override void AppendUnassignedFilteredAI(House house, IList<Assignment> list)
		{
			if (house.IsLeading())
			{
				FactionClaims claims = house.GetFaction().Get<FactionClaims>();
				// The pooled system list is returned when the using block ends, so it must not be
				// kept after the loop.
				using (PooledList<StarSystem> systems = CoreDom.Traversal.GetSystems(house.GetDomain()))
				{
					for (int i = 0; i < systems.Count; ++i)
					{
						if (claims.GetOwningClaimStrength(systems[i]) == ClaimStrength.None)
							list.Add(CreateOwningClaimAssignment.Get(Game, this, house, systems[i]));
					}
				}
				IList<StarSystem> nearby = house.GetDomain().Get<ProximitySys.IProximityChecker>().NearbySystemList;
				for (int i = 0; i < nearby.Count; ++i)
				{
					if (nearby[i].IsColonized && claims.GetOwningClaimStrength(nearby[i]) == ClaimStrength.None)
						list.Add(CreateOwningClaimAssignment.Get(Game, this, house, nearby[i]));
				}
			}
		}

		/// <summary>
		/// Non-system targets and uncolonized systems yield no candidate, and the candidate always
		/// belongs to the player's house.
		/// </summary>
		public override void AppendUnassignedPlayer(Entity target, IList<Assignment> list)
		{
			StarSystem system = target as StarSystem;
			if (system != null && system.IsColonized)
				list.Add(CreateOwningClaimAssignment.Get(Game, this, Game.PlayerHouse, system));
		}

		public override ICharacterAction GetAssigneeDrivenPlayerAction(Character assignee) { return new CreateOwningClaimAssigneeAction(Game, this, assignee); }

		#endregion //Methods

		#region Nested Types

		class CreateOwningClaimAssigneeAction
			:	AssigneePlayerActionOnSystem<CreateOwningClaimAssignmentFactory>
		{
			public CreateOwningClaimAssigneeAction(Game game, CreateOwningClaimAssignmentFactory factory, Character assignee)
				:	base(game, factory, assignee)
			{ }

			/// <summary>
			/// The chosen system is paired with the player's house, whichever assignee started the
			/// action.
			/// </summary>
			protected override AssignmentOnSystem GetAssignment(StarSystem targetSystem) { return CreateOwningClaimAssignment.Get(Game, Factory, Game.PlayerHouse, targetSystem); }
		} // class CreateOwningClaimAssigneeAction

		#endregion //Nested Types
	} // class CreateOwningClaimAssignmentFactory
} // namespace Telmetra.StarDynasties.Engine.Simulation.Claims
