/*
 * Sets up a battle before it is resolved. Commanders are assigned to both houses, a fleet is built
 * for each side, and both are combined in a CombatPlan. The sides then take turns asking for
 * support, up to the context's limit.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;
using Telmetra.StarDynasties.Engine.Simulation.Military;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Logic {
	class CombatBuildup {
		private readonly Game Game;
		private readonly CombatDom CombatDom;
		public readonly DrawSupport DrawSupport;

		public CombatBuildup(Game game) {
			Game = game;
			CombatDom = Game.Domains.Get<CombatDom>();
			DrawSupport = new DrawSupport(Game);
		}

		public CombatPlan Buildup(CombatContext context) {
			FleetHouseData attackingHouseData = new FleetHouseData(context.AttackingHouse);
			FleetHouseData defendingHouseData = new FleetHouseData(context.DefendingHouse);
			// Each side is passed as its own fleet leader, so both assignments take the
			// fleet-commander path and neither is treated as a surprise.
			CombatDom.AssignPersonnel.Assign(context.StarSystem, attackingHouseData, context.AttackingHouse, context.DefendingHouse, true, false);
			CombatDom.AssignPersonnel.Assign(context.StarSystem, defendingHouseData, context.DefendingHouse, context.AttackingHouse, false, false);
			Fleet attackingFleet = new Fleet(Game, attackingHouseData.House, null, context.StarSystem, true);
			Fleet defendingFleet = new Fleet(Game, defendingHouseData.House, null, context.StarSystem, false);
			CombatPlan plan = new CombatPlan(Game, context, attackingFleet, defendingFleet);
			DrawSupport.DrawSupportResult defendingResult = DrawSupport.DrawSupportResult.SupportRequestedAccepted;
			DrawSupport.DrawSupportResult attackingResult = DrawSupport.DrawSupportResult.SupportRequestedAccepted;
			// The loop ends once attackingResult equals the enum's zero value or after
			// MaxSupportRequests rounds. With a limit of 3 and no free defender request, round 0
			// asks only for the attacker, while rounds 1 and 2 ask for both sides and round 2 is
			// flagged as the last.
			for(int index = 0; attackingResult != 0 && index < context.MaxSupportRequests; ++index) {
				// The defender is only asked again while its last result is non-zero or the
				// attacker's request was just accepted.
				if((index > 0 || context.HasDefenderFreeSupportRequest) && (defendingResult != 0 || attackingResult == DrawSupport.DrawSupportResult.SupportRequestedAccepted))
					defendingResult = DrawSupport.Do(plan.DefendingPlan, index == context.MaxSupportRequests - 1);
				attackingResult = DrawSupport.Do(plan.AttackingPlan, index == context.MaxSupportRequests - 1);
			}
			return plan;
		}
	}
}
