/*
 * Handles the abandonment of a star system in an economic collapse. Collapse opens an event update
 * and hands it, still open, to AbandonColony, which closes it. AbandonColony penalises everyone
 * living in the system. If the ruling house leads its faction, leadership passes to another house
 * or faction, or the faction leaves or disbands its league, and all its wars end. Otherwise it
 * emits rank and system-loss emotions. In both cases the resident houses are then rehomed, the
 * system is depopulated and detached from its faction, and a game-over check runs.
 */
#region Using Directives

using System.Linq;
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Data;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Utility;

#endregion

namespace Telmetra.StarDynasties.Engine.EconomySys
{
	/// <summary>
	/// Engine mechanis for abandoning a star system in an economic collapse.
	/// This is a separate mechanis from bombing/devastation--much lighter.
	/// </summary>
	internal class CollapseEventLogic
	{
		private readonly Game Game;
		private readonly MapDom Map;
		private readonly EmotionDom Emotion;
		private readonly PoliticsDom PoliticsDom;
		private readonly CoreDom CoreDom;
		private readonly KinshipDom KinshipDom;
		private readonly OpinionDom OpinionDom;
		private readonly SocialStatusDom SocialStatusDom;

		public CollapseEventLogic(Game game)
		{
			Game = game;
			Map = Game.Domains.Get<MapDom>();
			Emotion = Game.Domains.Get<EmotionDom>();
			PoliticsDom = Game.Domains.Get<PoliticsDom>();
			CoreDom = Game.Domains.Get<CoreDom>();
			KinshipDom = Game.Domains.Get<KinshipDom>();
			OpinionDom = Game.Domains.Get<OpinionDom>();
			SocialStatusDom = Game.Domains.Get<SocialStatusDom>();
		}

		/// <summary>
		/// Does nothing for a system with no ruling house. The head and leader may be null but are
		/// still passed to the update as related characters.
		/// </summary>
		public void Collapse(StarSystem starSystem)
		{
			if (starSystem.RulingHouse == null)
				return;

			if (starSystem.Faction.IsPlayerFaction())
				Game.Domains.Get<TutorialDom>().EnsureShown<EconomyTutorial>();

			var house = starSystem.RulingHouse;
			var head = house.GetCurrentHead(); // Returns null if the whole family is dead
			var leader = house.GetFaction().GetCurrentLeader(); // Could be null if the game has just been created...

			var update = Game.Events.OpenUpdate("EconomySys.EconomicCollapseUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			update.SetLocation(starSystem);
			update.AddRelatedCharacter(house.LegalHead, MinimumImportance.Medium);
			update.AddRelatedCharacter(head, MinimumImportance.Medium);
			update.AddRelatedCharacter(leader, MinimumImportance.Medium);
			update.SetParameter("StarSystem", starSystem);
			update.SetParameter("EscapedHouses", new PersistableList<House>(starSystem.ResidentHouseList));

			// The update is still open here, so AbandonColony can attach its emotions and status
			// events to it before closing it.
			AbandonColony(starSystem, update);
		}

		/// <summary>
		/// Create emotions, transfer leadership and rehome displaced houses
		/// </summary>
		public void AbandonColony(StarSystem starSystem, EventUpdate update)
		{
			// This guard repeats the one in Collapse because AbandonColony is public and can be
			// called directly with an update.
			if (starSystem.RulingHouse == null)
				return;

			var house = starSystem.RulingHouse;
			var head = house.GetCurrentHead(); // Returns null if the whole family is dead
			var faction = house.GetFaction();
			var legalLeader = faction.GetLegalLeader();
			var leader = faction.GetCurrentLeader(); // Could be null if the game has just been created...


			foreach (var movingHouse in starSystem.ResidentHouseList)
			{
				foreach (var member in movingHouse.LivingMemberList)
				{
					Emotion.AddEventEmotion(update, "EconomySys.AbandonedColonyEmotion", member, null, 1);
					// Status penalty by rank: a head who is also a ruler gets -4, any other head
					// -2, and a member who is not a head -1.
					SocialStatusDom.AddEvent("Economy.AbandonedColonyStatusEvent", update, member, member.IsHead() ? (member.IsRuler() ? -4 : -2) : -1);
				}
			}

			// Only the leading house's loss changes who leads the faction or league. Any other
			// ruling house's loss is reported as a lost system.
			if (house.IsLeading())
			{
				// Run the event before wars end, to produce more nuanced outcomes
				Game.Events.CloseUpdate(update);

				// If the faction still holds other systems, leadership passes to another house
				// inside the same faction.
				if (faction.SystemList.Count() > 1)
				{
					TransferLeadership(faction, house);
				}
				else if (faction.IsMasterFaction())
				{
					// A master faction with three or more factions in its league hands the master
					// role to another faction and then leaves the league. With two or fewer
					// factions the league is disbanded.
					if (faction.League.FactionList.Count() > 2)
					{
						TransferLeadership(faction.League, faction);
						CoreDom.EdgeChanges.ChangeLeagueOfFaction(faction, null, true);
					}
					else
					{
						PoliticsDom.League.DisbandLeague(faction.League);
					}
				}
				else
				{
					// This branch is for a single-system faction that is not a master faction.
					PoliticsDom.Faction.RemoveFromLeagueIfRelevant(faction);
				}

				faction.Get<FactionWars>().EndAllWars(true, War.EndCelebration.MajorIfMostGains);
			}
			else
			{
				foreach (var emitHead in house.HeadList)
					Emotion.AddEmotion(new HeadRankChangedEmotion(Game, update, emitHead, null, HouseType.Ruling, null));

				foreach (var emitLeader in faction.LeaderList)
					Emotion.AddEmotion(new SystemLostEmotion(Game, update, emitLeader, null, starSystem.Yield(), faction.SystemList.Count() - 1));

				SocialStatusDom.AddEvent(SystemLostStatusEvent.Get(Game, update, leader, starSystem));

				Game.Events.CloseUpdate(update);
			}

			// ToList takes a snapshot, so rehoming, which changes each house's home system, does
			// not alter the list being enumerated. Every house is rehomed with no skipped systems.
			foreach (var movingHouse in starSystem.ResidentHouseList.ToList())
				RehomeHouse(movingHouse, 0);

			// Depopulation and detaching the faction run after rehoming, and the game-over check
			// runs last, once the system no longer belongs to the faction.
			Map.Depopulate(starSystem);

			CoreDom.EdgeChanges.ChangeFactionOfStarSystem(starSystem, null, true);
			CoreDom.PlayerManagement.CheckForGameOver();
		}

		/// <summary>
		/// Prefers merging the house into a kin's house. Kin are taken from the legal head's known
		/// characters who are kin-related and legal, and who live in another system whose house has
		/// room for all moving members. For example, 3 movers join a 5-member house only if its
		/// fair limit is at least 8. The closest kin by kin distance wins. Otherwise the house
		/// moves to one of up to five nearest populated systems.
		/// </summary>
		private void RehomeHouse(House house, int skipNClosestSystems)
		{
			var numMovingHouseMembers = house.LivingMemberList.Count();

			House newFamily;
			var kin = house.LegalHead.KnownCharacterList.Where(c => KinshipDom.AreKinRelated(c, house.LegalHead) && c.IsLegal() && c.GetHomeSystem() != null && c.GetHomeSystem() != house.HomeSystem && c.House.Get<HouseChildrenComponent>().GetFairPopulationLimit() >= (c.House.LivingMemberList.Count() + numMovingHouseMembers));
			if (kin.Any())
			{
				newFamily = KinshipDom.SortByKinDistance(house.LegalHead, kin).First().House;
				var starSystem = newFamily.HomeSystem;
				// The home system changes before the merge, so the moved house ends up in the
				// kin's system.
				CoreDom.EdgeChanges.ChangeHomeSystemOfHouse(house, starSystem);
				PoliticsDom.House.MergeHouse(newFamily, house, null);
				var update = Game.Events.OpenUpdate("ReHomedHouseMergeUpdate", StoryAbstraction.LeakyDependent, ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
				update.SetLocation(starSystem);
				update.AddRelatedCharacter(newFamily.LegalHead, MinimumImportance.High, "Character");
				update.SetParameter("House", house);
				Game.Events.CloseUpdate(update);
				return;
			}

			// Candidates exclude the house's current home, sorted by step distance, with the first
			// skipNClosestSystems dropped and at most five kept.
			var closeSystems = Game.Galaxy.AllStarSystemList.Where(s => s != house.HomeSystem && s.IsPopulated()).OrderBy(s => house.HomeSystem.GetStepDistance(s)).Skip(skipNClosestSystems).Take(5).ToList();
			// Picks uniformly among the candidates. With 3 candidates Next(3) yields an index from
			// 0 to 2.
			var newHome = closeSystems[Game.Random.Next(System.Math.Min(closeSystems.Count, 5))];
			CoreDom.EdgeChanges.ChangeHomeSystemOfHouse(house, newHome);
		}

		/// <summary>
		/// The highest-ranking legal vassal becomes leader, and the capital moves to that vassal's
		/// house's home system. Heads of the new leading house get a Ruling to Leading rank change,
		/// and heads of the old house lose Leading. All emotions belong to one update opened and
		/// closed here.
		/// </summary>
		private void TransferLeadership(Faction faction, House oldLeadingHouse)
		{
			var OldLeader = oldLeadingHouse.LegalHead;
			var newLeader = PoliticsDom.GetHighestRankingLegalVassal(faction);
			var newLeadingHouse = newLeader.House;

			// Move the leading the role
			var system = newLeadingHouse.HomeSystem;
			CoreDom.EdgeChanges.SetCapitalSystem(system);

			var update = Game.Events.OpenUpdate("EconomySys.EconomicCollapseNewLeaderUpdate", StoryAbstraction.LeakyDependent, ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			update.SetLocation(system);
			update.AddRelatedCharacter(newLeader, MinimumImportance.Low);
			update.AddRelatedCharacter(OldLeader, MinimumImportance.Low);
			update.SetParameter("Character", newLeader);

			// After becoming Leading House:
			foreach (var emitHead in newLeadingHouse.HeadList) // all  heads become new leaders
				Emotion.AddEmotion(new HeadRankChangedEmotion(Game, update, emitHead, null, HouseType.Ruling, HouseType.Leading));

			foreach (var emitHead in oldLeadingHouse.HeadList) // all non-current heads are demoted to ruling house heads
				Emotion.AddEmotion(new HeadRankChangedEmotion(Game, update, emitHead, null, HouseType.Leading, null));

			Game.Events.CloseUpdate(update);
		}

		/// <summary>
		/// The master role in the league moves to the faction of the highest-ranking legal vassal
		/// leader. Its leaders gain Archon rank, and the old master faction's leaders lose it. The
		/// caller removes the old master faction from the league afterwards.
		/// </summary>
		private void TransferLeadership(League league, Faction oldMasterFaction)
		{
			var OldLeader = oldMasterFaction.GetLegalLeader();
			var newLeader = PoliticsDom.GetHighestRankingLegalVassalLeader(league);
			var newMaster = newLeader.GetFaction();

			// Move the leading the role
			var system = newMaster.CapitalSystem;
			CoreDom.EdgeChanges.SetMasterFaction(newMaster);

			var update = Game.Events.OpenUpdate("EconomySys.EconomicCollapseNewArchonUpdate", StoryAbstraction.LeakyDependent, ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			update.SetLocation(system);
			update.AddRelatedCharacter(newLeader, MinimumImportance.Low);
			update.AddRelatedCharacter(OldLeader, MinimumImportance.Low);
			update.SetParameter("Character", newLeader);


			// After becoming Leading House:
			foreach (var emitLeader in newMaster.LeaderList) // all  heads become new leaders
				Emotion.AddEmotion(new HeadRankChangedEmotion(Game, update, emitLeader, null, HouseType.Leading, HouseType.Archon));

			foreach (var emitLeader in oldMasterFaction.LeaderList) // all non-current heads are demoted to ruling house heads
				Emotion.AddEmotion(new HeadRankChangedEmotion(Game, update, emitLeader, null, HouseType.Archon, null));

			Game.Events.CloseUpdate(update);
		}
	}
}
