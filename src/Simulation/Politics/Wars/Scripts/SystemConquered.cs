/*
 * Applies the effects of a star system falling to a conquering faction. Do first captures the
 * losing faction, its league and its leader, then revalidates the war claims of the conqueror and
 * of its master. Conquered then transfers the system, posts a SystemConqueredUpdate with emotions
 * and status events for both sides, and publishes SystemConqueredEvent on the system and on both
 * factions. Afterwards Do may disband the loser's league, reruns controller, ruler, war-progress
 * and owner determination, and checks for game over. SystemConqueredEventArgs come from a pool and
 * are released right after publishing, so subscribers must not keep them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Scripts
{
	class SystemConquered
	{
		static ILog Log = LogManager.GetLogger(typeof(SystemConquered));

		readonly Game Game;
		readonly CoreDom CoreDom;
		readonly EmotionDom EmotionDom;
		readonly PoliticsDom PoliticsDom;
		readonly OpinionDom OpinionDom;
		readonly SocialStatusDom SocialStatusDom;

		readonly DetermineSystemController DetermineSystemController;
		/// <summary>
		/// This is the only determination helper exposed outside the class.
		/// </summary>
		public readonly DetermineSystemRuler DetermineSystemRuler;
		readonly DetermineWarProgress DetermineWarProgress;
		readonly DetermineSystemOwner DetermineSystemOwner;

		public SystemConquered(Game game)
		{
			Game = game;
			CoreDom = Game.Domains.Get<CoreDom>();
			EmotionDom = Game.Domains.Get<EmotionDom>();
			PoliticsDom = Game.Domains.Get<PoliticsDom>();
			OpinionDom = Game.Domains.Get<OpinionDom>();
			SocialStatusDom = Game.Domains.Get<SocialStatusDom>();

			DetermineSystemController = new DetermineSystemController(Game);
			DetermineSystemRuler = new DetermineSystemRuler(Game);
			DetermineWarProgress = new DetermineWarProgress(Game);
			DetermineSystemOwner = new DetermineSystemOwner(Game);
		}

		public void Do(Faction conqueringFaction, StarSystem starSystem, IEnumerable<Character> attackerAllies,Character originalAttacker, Character originalDefender)
		{
			if (Log.IsDebugEnabled) Log.Debug(starSystem + " conquered by " + conqueringFaction);

			// These values are read before Conquered runs, because ChangeFactionOfStarSystem sets
			// starSystem.Faction to the conqueror.
			Faction losingFaction = starSystem.Faction;
			Telmetra.StarDynasties.Engine.Data.Entities.League league = losingFaction.League;
			Character oldLeader = losingFaction.GetCurrentLeader();

			ValidateChampionedClaims(conqueringFaction);

			Conquered(conqueringFaction, starSystem, attackerAllies, originalAttacker, originalDefender);
			Game.Events.CopyPresentationFromLastChild();
			// The league is disbanded only when the losing faction was its master and the fallen
			// system was that faction's capital.
			if (league != null &&
				league.MasterFaction == losingFaction &&
				losingFaction.CapitalSystem == starSystem)
			{
				PoliticsDom.League.DisbandLeague(league);
			}

			//Adjust objects
			DetermineSystemController.Do(starSystem, losingFaction);
			// Snapshot of the system's faction after controller determination. The owner step runs
			// only if the ruler and war-progress steps leave that faction unchanged.
			Faction controllingFaction = starSystem.Faction;
			DetermineSystemRuler.Do(starSystem, oldLeader, losingFaction);
			DetermineWarProgress.Do(starSystem, losingFaction, oldLeader);
			if (controllingFaction == starSystem.Faction)
			{
				DetermineSystemOwner.Do(starSystem, losingFaction);
			}

			//Check for loser being gone
			CoreDom.PlayerManagement.CheckForGameOver();
		}

		void ValidateChampionedClaims(Faction conqueringFaction)
		{
			// Every explicit war of the conqueror is checked. If the conqueror has a master
			// faction, every explicit war of the master is checked too.
			foreach (War war in conqueringFaction.Get<FactionWars>().ExplicitWars)
			{
				war.ValidateClaim();
			}
			Faction masterFaction = conqueringFaction.GetMasterFaction();
			if(masterFaction != null)
			{
				foreach (War war in masterFaction.Get<FactionWars>().ExplicitWars)
				{
					war.ValidateClaim();
				}
			}
		}


		void Conquered(Faction attackingFaction, StarSystem starSystem, IEnumerable<Character> attackerAllies, Character originalAttacker, Character originalDefender)
		{
			Faction losingFaction = starSystem.Faction;
			Character oldRuler = starSystem.GetCurrentRuler();
			// This is the attacking faction's current leader. It is added to the event only when
			// it differs from originalAttacker, so one character is not listed twice.
			Character oldLeader = attackingFaction.GetCurrentLeader();

			CoreDom.EdgeChanges.ChangeFactionOfStarSystem(starSystem, attackingFaction);
			// The counts are taken after the transfer, so they already include the change. For
			// example, an attacker holding 4 systems afterwards gives GainedFromSystems 3 and
			// GainedToSystems 4.
			int attackerSystems = attackingFaction.SystemList.Count();
			int losingSystems = losingFaction.SystemList.Count();

			EventUpdate result = Game.Events.OpenUpdate("SystemConqueredUpdate");
			result.SetLocation(starSystem);
			result.AddRelatedCharacter(originalAttacker, MinimumImportance.Medium, "WinningLeader");
			if(oldLeader != originalAttacker)
				result.AddRelatedCharacter(oldLeader, MinimumImportance.Medium);
			result.AddRelatedCharacter(originalDefender, MinimumImportance.Medium);
			result.AddRelatedCharacter(oldRuler, MinimumImportance.Medium, "Ruler");
			result.SetParameter("LosingFaction", losingFaction);
			result.SetParameter("StarSystem", starSystem);
			result.SetParameter("GainedFromSystems", attackerSystems-1);
			result.SetParameter("GainedToSystems", attackerSystems);
			result.SetParameter("LostFromSystems", losingSystems-1);
			result.SetParameter("LostToSystems", losingSystems);

			//Emotions
			foreach (Character character in attackingFaction.LeaderList)
			{
				// Each attacking leader gets weight 1, with responsibility shared equally among
				// attackerAllies at 0.5. The emotion key includes the system ID.
				EmotionDom.AddEmotion(new SystemGainedEmotion(Game, result, character, ResponsibleParty.Equal(attackerAllies,.5f), "SystemGained" + starSystem.ID, attackerSystems-1, starSystem.Yield(), 1f));
			}
			// If the attacker is a non-master member of a league and the loser is outside that
			// league, the archon house heads also gain at half weight.
			if (attackingFaction.League != null && !attackingFaction.IsMasterFaction() && losingFaction.League != attackingFaction.League)
			{
				foreach (Character character in attackingFaction.GetArchonHouse().HeadList)
				{
					EmotionDom.AddEmotion(new SystemGainedEmotion(Game, result, character, ResponsibleParty.Equal(attackerAllies,.5f), "SystemGained" + starSystem.ID, attackerSystems-1, starSystem.Yield(), .5f));
				}
			}

			//SocialStatus
			SocialStatusDom.AddEvent(SystemGainedStatusEvent.Get(Game, result, originalAttacker, starSystem));

			foreach (Character character in losingFaction.LeaderList)
			{
				// Losing leaders blame originalAttacker alone and receive the post-transfer system
				// count.
				EmotionDom.AddEmotion(new SystemLostEmotion(Game, result, character, ResponsibleParty.Solely(originalAttacker, 1f), "SystemLost" + starSystem.ID, starSystem.Yield(), losingSystems, 1f));
			}
			// Mirrors the attacker case: archon heads of a non-master losing faction are affected
			// at half weight, unless both factions share a league.
			if (losingFaction.League != null && !losingFaction.IsMasterFaction() && losingFaction.League != attackingFaction.League)
			{
				foreach (Character character in losingFaction.GetArchonHouse().HeadList)
				{
					EmotionDom.AddEmotion(new SystemLostEmotion(Game, result, character, ResponsibleParty.Solely(originalAttacker, 1f), "SystemLost" + starSystem.ID, starSystem.Yield(), losingSystems, .5f));
				}
			}

			//SocialStatus
			SocialStatusDom.AddEvent(SystemLostStatusEvent.Get(Game, result, originalDefender, starSystem));

			// The args are published to the system first, then to the losing faction, then to the
			// attacking faction. The using block returns them to the pool afterwards.
			using(var args = SystemConqueredEventArgs.Get(starSystem, losingFaction, attackingFaction))
			{
				starSystem.Get<SystemConqueredEvent>().Publish(args);
				losingFaction.Get<SystemConqueredEvent>().Publish(args);
				attackingFaction.Get<SystemConqueredEvent>().Publish(args);
			}

			Game.Events.CloseUpdate(result);
			return;
		}
	}



	/// <summary>
	/// Attaches this event component to every StarSystem and Faction when it is enabled, which
	/// Conquered relies on when it calls Get.
	/// </summary>
	[AttachOnEnable(typeof(StarSystem), false)]
	[AttachOnEnable(typeof(Faction), false)]
	[DetachOnDisable(false)]
	class SystemConqueredEvent : EntityEvent<SystemConqueredEventArgs> { }

	class SystemConqueredEventArgs : DisposablePooledObject
	{
		/// <summary>
		/// Hides the base Get. It reuses a pooled instance (128 passed as the pool size) and
		/// overwrites all three properties.
		/// </summary>
		public static new SystemConqueredEventArgs Get(StarSystem starSystem, Faction losingFaction, Faction conqueringFaction)
		{
			var instance = Get<SystemConqueredEventArgs>(()=> new SystemConqueredEventArgs(), 128);
			instance.StarSystem = starSystem;
			instance.LosingFaction = losingFaction;
			instance.ConqueringFaction = conqueringFaction;
			return instance;
		}

		public StarSystem StarSystem {get; private set;}
		public Faction LosingFaction {get; private set;}
		public Faction ConqueringFaction {get; private set;}
		SystemConqueredEventArgs() : base() { }
		/// <summary>
		/// Clears the entity references so a pooled instance does not hold onto systems or
		/// factions.
		/// </summary>
		protected override void OnRelease()
		{
			base.OnRelease();
			StarSystem = null;
			LosingFaction = null;
			ConqueringFaction = null;
		}
	}

}
