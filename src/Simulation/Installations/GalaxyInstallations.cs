/*
 * Gives the galaxy a debug-only report counting how many installations of each name exist across
 * colonized star systems. The debug factory registers one internal entry whose callback builds the
 * report on demand. The report walks every star system, skips uncolonized ones and ones without a
 * StarInstallations component, and tallies installations by display name.
 */
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Installations
{
	[AttachOnCreate(typeof(Galaxy), false)]
	class GalaxyInstallations : GalaxyComponent, IDebugGetDataFactory
	{
		LazyText					DebugShowInstallationStatistics()
		{
			LazyText text = LazyText.Get();

			Dictionary<string, int> countByName = new Dictionary<string, int>();

			for (int i = 0; i < this.Galaxy.AllStarSystemList.Count; i++)
			{
				if (this.Galaxy.AllStarSystemList[i].IsColonized == true)
				{
					StarInstallations component = this.Galaxy.AllStarSystemList[i].Get<StarInstallations>();
					if (component != null)
					{
						for (int j = 0; j < component.InstallationList.Count; j++)
						{
							int count;

							// TryGetValue leaves count at 0 for a name not yet seen, so the first
							// occurrence stores 1 and each later one adds 1; two installations
							// sharing a name fold into one row.
							countByName.TryGetValue(component.InstallationList[j].NameAsString, out count);
							count++;
							countByName[component.InstallationList[j].NameAsString] = count;
						}
					}
				}
			}

			// The output has a header row, then one "name, count" line per distinct name in
			// dictionary enumeration order.
			text.Append("Installation, Count");
			foreach (KeyValuePair<string, int> item in countByName)
			{
				text.Append(Environment.NewLine, item.Key, ", ", item.Value);
			}
			return text;
		}

		IEnumerable<DebugGetData> IDebugGetDataFactory.GetDebugGetDatas()
		{
			yield return new DebugGetData("Show Installation Frequency", DebugVisibility.Internal, this.DebugShowInstallationStatistics);
		}
	}
}
