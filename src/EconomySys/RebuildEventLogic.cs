/*
 * Restores a depopulated system for a faction. It repopulates the system, sets its infrastructure
 * to level 1 and reports the rebuild in an event with a status gain for the faction's current
 * leader. It then appoints that leader head of the system's ruling house and runs the
 * colony-rebuilt story events.
 */
#region Using Directives

using Telmetra.StarDynasties.Engine.Data;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;

#endregion

namespace Telmetra.StarDynasties.Engine.EconomySys
{
	internal class RebuildEventLogic
	{
		/// <summary>
		/// Read once from Parameters when the type is initialised and shared by all instances.
		/// </summary>
		private static readonly float RebuildEconomySizeFraction = Parameters.GetFloat("EconomySys.RebuildEconomySizeFraction");
		private readonly Game Game;
		private readonly MapDom Map;
		private PoliticsDom PoliticsDom;
		private SocialStatusDom SocialStatusDom;

		public RebuildEventLogic(Game game)
		{
			Game = game;
			Map = Game.Domains.Get<MapDom>();
			PoliticsDom = Game.Domains.Get<PoliticsDom>();
			SocialStatusDom = game.Domains.Get<SocialStatusDom>();
		}


		public void Rebuild(Faction faction, StarSystem starSystem)
		{
			var leader = faction.GetCurrentLeader();
			Map.Repopulate(starSystem, faction);
			starSystem.Get<StarEconomy>().SetInfrastructureLevel(1);

			// The update is closed before the appointment, so the rebuild event and the
			// appointment are recorded separately.
			var update = Game.Events.OpenUpdate("EconomySys.RebuiltColonyUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			update.SetLocation(starSystem);
			update.AddRelatedCharacter(leader, MinimumImportance.Medium, "Character");
			update.SetParameter("StarSystem", starSystem);

			SocialStatusDom.AddEvent("Economy.RebuiltColonyStatusEvent", update, leader);
			Game.Events.CloseUpdate(update);

			// Officially make the leader the head of the restored system, with an event
			PoliticsDom.Head.AppointHead.AppointDecision(true, leader, starSystem, starSystem.RulingHouse);
			Map.StoryEventsOnColonyRebuilt.Do(starSystem);
		}
	}
}
