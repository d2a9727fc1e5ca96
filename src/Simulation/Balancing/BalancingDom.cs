/*
 * Reports faction stability as a telemetry source. For each faction it writes a CSV row with the
 * faction's active years, its counts of system and league changes, and the mean time between each
 * kind of change. The mean is ticksActive divided by the count, converted to years, or 0 when the
 * count is 0. For example, 1000 active ticks with 4 system changes gives TicksToYears(250). The
 * file is overwritten at a relative path, and the returned text only names that path.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation.Balancing.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Text;
using System;
using System.IO;
using System.Text;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.Simulation.Balancing
{
	class BalancingDom : Domain, ITelemetryReportSource
	{
		public override void Awake()
		{
			Game.Telemetry.RegisterTelemetrySource(this);
		}

		public LazyText GetTelemetryReport()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("Faction, Total Active (Years), Num Sys Change, As MTTH, Num League Change, As MTTH, Currently Active");
			foreach(Faction faction in Game.Galaxy.AllFactionList)
			{
				var stab = faction.Get<FactionStability>();
				int ticksActive = stab.GetTicksActive();
				// GetTicksActive returns -1 when there is no measurable active period, and such
				// factions are left out of the report.
				if (ticksActive < 0) continue;

				float years = TimeDom.TicksToYears(ticksActive);
				float mtth = TimeDom.TicksToYears(stab.NumSystemChange == 0 ? 0f : (float)ticksActive / stab.NumSystemChange);
				float leagueMtth = TimeDom.TicksToYears(stab.NumLeagueChange == 0 ? 0f : (float)ticksActive / stab.NumLeagueChange);
				sb.AppendLine(faction.ToString() + ", " +
					years.ToString() + ", " + stab.NumSystemChange.ToString() + ", " + mtth.ToString("n1") + ", " + 
					stab.NumLeagueChange.ToString() + ", " + leagueMtth.ToString("n1") + ", " + faction.IsEnabled.ToString());
			}

			string path = "tmp/factionstability.csv";
			File.WriteAllText(path, sb.ToString());

			return Text.LazyText.Get(Environment.NewLine + "Faction Stability Report - output to " + path);
		}
	}
}
