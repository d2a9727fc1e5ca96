/*
 * Runs the economy pass after each tick, in a fixed order. First every populated star system's
 * economy ticks, then every enabled faction's economy. Then house telemetry is sampled, and
 * finally each ruling house publishes its economy and updates its children limit from current
 * income. After a new game is generated, the whole pass runs four times.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.ChildrenSys;
using LumenWorks.Framework.IO.Csv;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Components
{
	[AttachOnCreate(typeof(Galaxy))]
	internal class TickEconomy
		: GalaxyComponent
		, IPostTickEventHandler
		, ISimulationTriggerHandler
		, IIdentifiesIfEnabled
		, INewGameGeneratedHandler
	{
		private EconomyDom EconomyDom;

		#region implemented abstract members of GalaxyComponent

		public override void OnAttach ()
		{
			// Cached on attach; PostTickEvent uses it for every telemetry sample.
			EconomyDom = Game.Domains.Get<EconomyDom> ();
		}

		#endregion
		#region IPostTickEventHandler implementation

		void IPostTickEventHandler.PostTickEvent()
		{
			// tick income for the star systems
			var systems = Game.Galaxy.AllStarSystemList;
			for (int i = 0; i < systems.Count; i++)
				if (systems [i].IsPopulated ())
				{
					systems [i].Get<StarEconomy> ().TickEconomy ();
					// No telemetry sample is taken at tick 0.
					if (Game.Galaxy.CurrentTime.Tick > 0)
						EconomyDom.Telemetry.AddSample (systems [i]);
				}

			// tick income for factions, league members through their master faction
			var factions = Game.Galaxy.FactionList;
			for (int i = 0; i < factions.Count; i++)
			{
				var f = factions [i];
				if (f.IsEnabled)
				{
					// A faction outside any league ticks itself. A league member that is not the
					// master matches neither branch, because the master's loop ticks it. As long
					// as the league has one master, each member therefore ticks once per pass,
					// with the master last.
					if (f.League == null)
						f.Get<FactionEconomy> ().TickFactionEconomy ();
					else if (f.IsMasterFaction ())
					{
						var league = f.League;
						for (int j = 0; j < league.FactionList.Count; j++)
						{
							if (league.FactionList [j] != f)
								league.FactionList [j].Get<FactionEconomy> ().TickFactionEconomy ();
						}
						f.Get<FactionEconomy> ().TickFactionEconomy ();
					}
				}
			}

			// record telemetry for houses
			if (Game.Galaxy.CurrentTime.Tick > 0)
			{
				var houses = Game.Galaxy.HouseList;
				for (int i = 0; i < houses.Count; i++)
					if (houses [i].IsEnabled)
						EconomyDom.Telemetry.AddSample (houses [i]);
			}

			// tick income for houses
			for (int i = 0; i < systems.Count; i++)
				if (systems [i].RulingHouse != null)
				{
					var house = systems [i].RulingHouse;
					house.Get<HouseEconomy> ().Publish (null);
					house.Get<HouseChildrenComponent> ().UpdateLimitBasedOnCurrentIncome ();
				}
		}

		#endregion

		#region INewGameGeneratedHandler implementation

		void INewGameGeneratedHandler.NewGameGenerated ()
		{
			for (int i = 0; i < 4; i++)
				((IPostTickEventHandler)this).PostTickEvent ();
		}

		#endregion
	}
}
