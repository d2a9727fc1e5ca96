/*
 * Galaxy component, attached when a galaxy is created, that provides an internal debug action to
 * re-randomize unrest on every star system.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion
{
	[AttachOnCreate(typeof(Galaxy), false)]
	class GalaxySystemRebellion : GalaxyComponent, IDebugActionFactory
	{
		IEnumerable<DebugAction> IDebugActionFactory.GetDebugActions()
		{
			yield return new DebugAction("Reset Unrest Randomly", DebugVisibility.Internal, () =>
			{
				var systems = Galaxy.AllStarSystemList;
				for (int i = 0; i < systems.Count; i++)
					systems[i].Get<SystemRebellionComponent>().SetUnrestRandomlyOnCreate();
			});
		}
	}
}
