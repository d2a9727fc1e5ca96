/*
 * Turns a finished combat into one game event update. It picks a template from how the fight ended
 * and who took part, then opens the update and cuts the star system's infrastructure by the
 * strength both fleets lost. It then records winner, loser, attacker, defender and their fleet
 * strengths as parameters. Each participating house on both sides gets an emotion entry and, if it
 * leads a fleet, a social status change. The description is rebuilt last and the update is closed,
 * so every call between OpenUpdate and CloseUpdate writes onto the same open update.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution
{
	class CombatEnd
	{
		/// <summary>
		/// Share of the fleet strength lost by both sides that is removed from the star system's
		/// infrastructure level; see ApplyEconomyDamage.
		/// </summary>
		const float EconomyDamageMultipler = 0.03f;

		readonly Game Game;
		readonly EmotionDom EmotionDom;
		readonly SocialStatus.SocialStatusDom SocialStatusDom;

		/// <summary>
		/// Both domain lookups happen once here, so the domains must already be available from
		/// Game.Domains when a CombatEnd is built.
		/// </summary>
		public CombatEnd(Game game)
		{
			Game = game;
			EmotionDom = Game.Domains.Get<EmotionDom>();
			SocialStatusDom = Game.Domains.Get<SocialStatus.SocialStatusDom>();
		}

		public void Do(Combat combat, CombatPlanReport combatReport)
		{
			var templateName = PickUpdateTemplate(combat);

			// Everything from here to CloseUpdate at the end of Do attaches to this open update;
			// the template picked above decides its base text.
			var update = Game.Events.OpenUpdate(templateName, Engine.Evaluator.ContextWhileOpen.Normal, Engine.Evaluator.StoryAbstraction.TightDependent);
			update.SetLocation(combat.Location, "StarSystem");

			ApplyEconomyDamage(combat, update);

			Military.Fleet winningFleet, losingFleet;
			// The attacker/defender variables are swapped when the defender wins, so below they
			// mean winner/loser. The winning/losing "starting" variables hold starting strengths.
			Military.FleetStrength attackerFleetStartingStrength, defenderFleetStartingStrength, winningFleetStartingStrength, losingFleetStartingStrength;
			// Any result other than AttackerWins is treated as a defender win here.
			if (combat.Result == CombatResultType.AttackerWins)
			{
				winningFleet = combat.Plan.AttackingFleet;
				losingFleet = combat.Plan.DefendingFleet;
				attackerFleetStartingStrength = combat.AttackerStartingFleetStrength;
				defenderFleetStartingStrength = combat.DefenderStartingFleetStrength;
				winningFleetStartingStrength = combat.AttackerStartingFleetStrength;
				losingFleetStartingStrength = combat.DefenderStartingFleetStrength;
			}
			else
			{
				winningFleet = combat.Plan.DefendingFleet;
				losingFleet = combat.Plan.AttackingFleet;
				attackerFleetStartingStrength = combat.DefenderStartingFleetStrength;
				defenderFleetStartingStrength = combat.AttackerStartingFleetStrength;
				winningFleetStartingStrength = combat.DefenderStartingFleetStrength;
				losingFleetStartingStrength = combat.AttackerStartingFleetStrength;
			}

			update.SetParameter("WinningSide", winningFleet.FleetLeadingEntity);
			update.SetParameter("LosingSide", losingFleet.FleetLeadingEntity);
			update.SetParameter("AttackingSide", combat.Plan.AttackingFleet.FleetLeadingEntity);
			update.SetParameter("DefendingSide", combat.Plan.DefendingFleet.FleetLeadingEntity);
			// These use the combat's own attacker and defender strengths, not the swapped locals
			// above.
			update.SetParameter("AttackingSideStartingFleet", combat.AttackerStartingFleetStrength);
			update.SetParameter("DefendingSideStartingFleet", combat.DefenderStartingFleetStrength);
			update.SetParameter("WinningSideStartingFleet", winningFleetStartingStrength);
			update.SetParameter("LosingSideStartingFleet", losingFleetStartingStrength);
			update.SetParameter("AttackingSideEndingFleet", combat.AttackerEndingFleetStrength);
			update.SetParameter("DefendingSideEndingFleet", combat.DefenderEndingFleetStrength);
			update.SetParameter("CombatReport", combatReport);

			update.AddRelatedCharacter(winningFleet.FleetLeader, Engine.Evaluator.MinimumImportance.High);
			update.AddRelatedCharacter(losingFleet.FleetLeader, Engine.Evaluator.MinimumImportance.High);
			// The player character is added only when the player's house is a member of either
			// fleet, and only with PlayerOnly importance.
			if (winningFleet.MemberHouseList.Contains(Game.PlayerHouse) ||
				losingFleet.MemberHouseList.Contains(Game.PlayerHouse))
				update.AddRelatedCharacter(Game.PlayerCharacter, Engine.Evaluator.MinimumImportance.PlayerOnly);

			// Stays null unless a player house takes part in a fight that did not end in a
			// retreat. Because the losing loop runs second, a defeat description replaces a
			// victory one.
			string singleDescToReplace = null;
			foreach (var house in winningFleet.ParticipantHouseList)
			{
				if (combat.LastRoundResult != Round.CombatRoundResult.AttackerRetreats &&
					combat.LastRoundResult != Round.CombatRoundResult.DefenderRetreats &&
					house.IsPlayerHouse())
				{
					// Here the attacker variable holds the winner's starting strength, so
					// "Favored" means the winner started stronger; equal strengths give
					// "NotFavored".
					singleDescToReplace = attackerFleetStartingStrength > defenderFleetStartingStrength ?
						"!Favored.MinorVictory" :
						"!NotFavored.MinorVictory";
				}
				// The ratio is loser over winner starting totals, so an underdog win weighs more.
				// For example, loser 5 and winner 10 give tanh(0.5) ≈ 0.46, and a house that
				// supplied half the fleet gets about 0.23. The 0.1 floor applies before scaling by
				// the supplied fraction, and float.Epsilon keeps a zero winner total from dividing
				// by zero.
				var importance =
					Math.Max(0.1f, (float)Math.Tanh(defenderFleetStartingStrength.Total / (attackerFleetStartingStrength.Total + float.Epsilon))) *
					winningFleet.GetFractionOfMilitarySupplied(house);
				// GetResponsiblePartyList returns null for a winning house whose heads include the
				// fleet leader.
				EmotionDom.AddEventEmotion(update, "Combat.WonSkirmishEmotion", house.HeadList, GetResponsiblePartyList(house, winningFleet, losingFleet, false), importance);
				// The attacker/defender locals passed here hold winner/loser starting strengths,
				// matching AddStatusEvent's parameter order.
				AddStatusEvent(update, combat, house, winningFleet, losingFleet, attackerFleetStartingStrength, defenderFleetStartingStrength);
			}

			foreach (var house in losingFleet.ParticipantHouseList)
			{
				if (combat.LastRoundResult != Round.CombatRoundResult.AttackerRetreats &&
					combat.LastRoundResult != Round.CombatRoundResult.DefenderRetreats &&
					house.IsPlayerHouse())
				{
					// If the winner started stronger, the loss counts as NotFavored; if strengths
					// were equal or the winner was weaker, it counts as Favored.
					singleDescToReplace = attackerFleetStartingStrength > defenderFleetStartingStrength ? "!NotFavored.MinorDefeat" : "!Favored.MinorDefeat";
				}
				// Same weight as on the winning side, scaled by this house's share of the losing
				// fleet.
				var importance =
					Math.Max(0.1f, (float)Math.Tanh(defenderFleetStartingStrength.Total / (attackerFleetStartingStrength.Total + float.Epsilon))) *
					losingFleet.GetFractionOfMilitarySupplied(house);
				EmotionDom.AddEventEmotion(update, "Combat.LostSkirmishEmotion", house.HeadList, GetResponsiblePartyList(house, losingFleet, winningFleet, true), importance);
				AddStatusEvent(update, combat, house, winningFleet, losingFleet, attackerFleetStartingStrength, defenderFleetStartingStrength);
			}

			// Descriptions are cleared before re-adding, so the update ends with at most one
			// player-specific line followed by the report.
			update.ClearDescription();

			if (singleDescToReplace != null)
				update.AddDescription(singleDescToReplace);

			update.AddDescription("!FleetSkirmish.Report");

			Game.Events.CloseUpdate(update);
		}

		/// <summary>
		/// Retreat is checked first, so a retreat always uses the mid-skirmish template even when
		/// the player is involved. Otherwise, non-player fights use the generic template. Player
		/// fights pick Larger or Smaller by comparing winner and loser starting strengths, and a
		/// tie goes to Smaller.
		/// </summary>
		string PickUpdateTemplate(Combat combat)
		{
			if (combat.LastRoundResult == Round.CombatRoundResult.AttackerRetreats ||
				combat.LastRoundResult == Round.CombatRoundResult.DefenderRetreats)
				return "Combat.MidSkirmishRetreatUpdate";

			if (!combat.IsPlayerInvolved)
				return "Combat.FleetSkirmishUpdate";

			var winnerStrength = combat.Result == CombatResultType.AttackerWins ? combat.AttackerStartingFleetStrength : combat.DefenderStartingFleetStrength;
			var loserStrength = combat.Result == CombatResultType.AttackerWins ? combat.DefenderStartingFleetStrength : combat.AttackerStartingFleetStrength;

			if (winnerStrength > loserStrength)
				return "Combat.PCSkirmishResult.Larger.None.Update";

			return "Combat.PCSkirmishResult.Smaller.None.Update";
		}

		/// <summary>
		/// Damage is both fleets' starting totals minus their ending totals, times 0.03, rounded
		/// and floored at zero; for example, 100 and 80 falling to 60 and 20 lose 100, giving 3
		/// levels. The star's rulers get an emotion weighted by the share of the previous level
		/// removed, so 3 of 10 gives 0.3. The attacking leader is blamed with weight 1 and each
		/// attacking ally with 0.2. Returns whether any level was removed.
		/// </summary>
		bool ApplyEconomyDamage(Combat combat, EventUpdate update)
		{
			var starEconomy = combat.Location.Get<Engine.EconomySys.StarEconomy>();
			var prevInfrastructureLevel = starEconomy.InfrastructureLevel;

			var damage = (combat.AttackerStartingFleetStrength.Total + combat.DefenderStartingFleetStrength.Total
						  - combat.AttackerEndingFleetStrength.Total - combat.DefenderEndingFleetStrength.Total) * EconomyDamageMultipler;

			int rounded = Math.Max(0, (int)Math.Round(damage));

			starEconomy.AddInfrastructureLevel(-1 * rounded);

			var parties = new List<ResponsibleParty>();
			parties.Add(new ResponsibleParty(combat.Plan.AttackingFleet.FleetLeader, 1));
			for (int iAlly = 0; iAlly < combat.Plan.AttackingFleet.AllyList.Count; iAlly++)
				parties.Add(new ResponsibleParty(combat.Plan.AttackingFleet.AllyList[iAlly], 0.2f));

			float fraction;
			// A previous level of zero would divide by zero, so the fraction is set to 0 instead.
			if (prevInfrastructureLevel == 0)
				fraction = 0;
			else
			{
				fraction = 1 - (float)(prevInfrastructureLevel - rounded) / prevInfrastructureLevel;
			}
			EmotionDom.AddEventEmotion(update, "Combat.EconomyDamageEmotion", combat.Location.RulerList, parties, fraction);
			return rounded > 0;
		}

		/// <summary>
		/// Chooses whom a house's heads hold responsible. On a loss where the heads include the
		/// fleet leader, blame falls wholly on the opposing leader; otherwise it is split evenly
		/// between the own and opposing leaders. On a win, credit goes to the own fleet leader only
		/// when that leader is not among the heads; otherwise null is returned.
		/// </summary>
		List<ResponsibleParty> GetResponsiblePartyList(House house, Military.Fleet fleet, Military.Fleet opponentFleet, bool isLoss)
		{
			List<ResponsibleParty> list = null;
			if (isLoss)
			{
				if (house.HeadList.Contains(fleet.FleetLeader))
				{
					list = new List<ResponsibleParty>
					{
						new ResponsibleParty(opponentFleet.FleetLeader, 1)
					};
				}
				else
				{
					list = new List<ResponsibleParty>(3)
					{
						new ResponsibleParty(fleet.FleetLeader, 0.5f),
						new ResponsibleParty(opponentFleet.FleetLeader, 0.5f)
					};
				}
			}
			else if (!house.HeadList.Contains(fleet.FleetLeader))
			{
				list = new List<ResponsibleParty>(2)
				{
					new ResponsibleParty(fleet.FleetLeader, 1)
				};
			}
			return list;
		}

		/// <summary>
		/// Only houses leading the attacking or defending fleet get status changes. A winner that
		/// started weaker gives the fleet's commander +2, plus +1 to the house head if different;
		/// otherwise the commander gets +1. A loser that started weaker costs the commander 1;
		/// losing while equal or stronger costs the commander and a different house head 2 each.
		/// </summary>
		void AddStatusEvent(EventUpdate update, Combat combat, House house,
			Military.Fleet winningFleet, Military.Fleet losingFleet,
			Military.FleetStrength winningFleetStartingStrength, Military.FleetStrength losingFleetStartingStrength)
		{
			if (combat.Plan.AttackingFleet.FleetLeadingHouse != house &&
				combat.Plan.DefendingFleet.FleetLeadingHouse != house)
				return;

			if (winningFleet.IsMember(house))
			{
				if (winningFleetStartingStrength < losingFleetStartingStrength)
				{
					var winningFleetCommander = winningFleet.GetCommander(winningFleet.FleetLeadingHouse);
					SocialStatusDom.AddEvent("Combat.SkirmishVictoryStatusEvent", update, winningFleetCommander, 2);
					if (winningFleetCommander != house.GetCurrentHead())
						SocialStatusDom.AddEvent("Combat.SkirmishVictoryStatusEvent", update, house.GetCurrentHead(), 1);
				}
				else
				{
					SocialStatusDom.AddEvent("Combat.SkirmishVictoryStatusEvent", update, winningFleet.GetCommander(winningFleet.FleetLeadingHouse), 1);
				}
			}
			else
			{
				if (losingFleetStartingStrength < winningFleetStartingStrength)
				{
					SocialStatusDom.AddEvent("Combat.SkirmishLostStatusEvent", update, losingFleet.GetCommander(losingFleet.FleetLeadingHouse), -1);
				}
				else
				{
					var losingFleetCommander = losingFleet.GetCommander(losingFleet.FleetLeadingHouse);
					SocialStatusDom.AddEvent("Combat.SkirmishLostStatusEvent", update, losingFleetCommander, -2);
					if (losingFleetCommander != house.GetCurrentHead())
						SocialStatusDom.AddEvent("Combat.SkirmishLostStatusEvent", update, house.GetCurrentHead(), -2);
				}
			}
		}
	}
}
