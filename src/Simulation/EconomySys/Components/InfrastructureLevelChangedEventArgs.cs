/*
 * A pooled, reusable payload that records one star system's previous and new infrastructure level.
 * Get takes an instance from the pool and overwrites all three values, and OnRelease drops the
 * system reference when the instance goes back.
 */
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Components
{
	internal class InfrastructureLevelChangedEventArgs
		: DisposablePooledObject
	{
		public static InfrastructureLevelChangedEventArgs Get(StarSystem starSystem, int prevLevel, int newLevel)
		{
			var p = Get<InfrastructureLevelChangedEventArgs> (() => new InfrastructureLevelChangedEventArgs (), 128);
			p.StarSystem = starSystem;
			p.PrevLevel = prevLevel;
			p.NewLevel = newLevel;
			return p;
		}

		public StarSystem StarSystem { get; private set; }
		public int PrevLevel { get; private set; }
		public int NewLevel { get; private set; }
		/// <summary>
		/// The signed change: going from 4 down to 2 gives -2.
		/// </summary>
		public int Delta { get { return NewLevel - PrevLevel; } }

		private InfrastructureLevelChangedEventArgs () : base ()
		{
			
		}

		#region implemented abstract members of DisposablePooledObject

		protected override void OnRelease ()
		{
			base.OnRelease ();
			StarSystem = null;
		}

		#endregion
	}
}
