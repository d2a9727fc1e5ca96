using System;
using Telmetra.StarDynasties.Engine.Views;


namespace Telmetra.StarDynasties.Engine
{
	/// <summary>
	/// Class for wrapping an undisposable game to allow testing in performance profiling.
	/// </summary>
	public class ProfilingGame : Game
	{
		// The domains read the creator-pack library when the base constructor wakes them; GameLoader loads it the same way.
		static ProfilingGame() { Main.EnsureCreatorPackLibraryLoaded(); }

		/// <summary>
		/// Built with a random seed, medium difficulty, no map check and no tutorial, and it starts
		/// running at once. Tick advances the simulation by one step when called.
		/// </summary>
		public ProfilingGame()
			: base((new Random()).Next(), Difficulty.Medium, null, false) {
				this.MarkStatic();
				this.Start();
			}

		public void Tick() {
			this.SimulationTick();
		}
	}
}
