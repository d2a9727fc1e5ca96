/*
 * Holds the state of one battle: its context, the attacking and defending fleets, and the lists of
 * houses already asked for support. CombatPlanForSide views created here let code work with one
 * side's fields without checking which side it is.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Logic {
	class CombatPlan {
		public readonly Game Game;
		public readonly CombatContext CombatContext;
		public readonly Military.Fleet AttackingFleet;
		public readonly Military.Fleet DefendingFleet;
		/// <summary>
		/// One set is used by both sides, so a house that ignored a call to arms is refused by
		/// either side.
		/// </summary>
		public readonly HashSet<House> IgnoredCallToArmsHouses = new HashSet<House>();
		public readonly List<House> AttackerAlreadyAskedList = new List<House>();
		public readonly List<House> DefenderAlreadyAskedList = new List<House>();
		public bool AttackerIssuedCallToArms;
		public bool DefenderIssuedCallToArms;
		public readonly CombatPlanForSide AttackingPlan;
		public readonly CombatPlanForSide DefendingPlan;
		public bool AttackerWantsToRetreat;

		public CombatPlan(Game game, CombatContext combatContext, Military.Fleet attackingFleet, Military.Fleet defendingFleet) {
			Game = game;
			CombatContext = combatContext;
			AttackingFleet = attackingFleet;
			DefendingFleet = defendingFleet;
			// The fleets are assigned before the side plans are built, because each
			// CombatPlanForSide constructor reads its Fleet at once.
			AttackingPlan = new CombatPlanForSide(this, true);
			DefendingPlan = new CombatPlanForSide(this, false);
		}

		/// <summary>
		/// True when a player house leads or is a member house on either side, or when a player
		/// character is among either side's allies.
		/// </summary>
		public bool IsPCInvolved() {
			if(AttackingFleet.FleetLeadingHouse.IsPlayerHouse() || AttackingFleet.AllyList.Any(a => a.IsPlayerCharacter()) || AttackingFleet.MemberHouseList.Any(h => h.IsPlayerHouse()) || DefendingFleet.FleetLeadingHouse.IsPlayerHouse() || DefendingFleet.AllyList.Any(a => a.IsPlayerCharacter()))
				return true;
			return DefendingFleet.MemberHouseList.Any(h => h.IsPlayerHouse());
		}
	}
}
