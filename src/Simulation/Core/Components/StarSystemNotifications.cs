/*
 * Stores the galaxy's current time as a per-system mark and reports it, giving WorldTime.MinValue
 * when no mark has been set yet.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Components
{
	[ModifyInNextMajorRelease]
	internal class StarSystemNotifications : StarSystemComponent, IPersistable
	{
		[PersistableField]
		private WorldTime ThresholdTime;

		public void SetThresholdTime()
		{
			ThresholdTime = Game.Galaxy.CurrentTime;
		}

		public WorldTime GetThresholdTime()
		{
			if (ThresholdTime == null)
			{
				return WorldTime.MinValue;
			}
			else
			{
				return ThresholdTime;
			}
		}
	}
}
