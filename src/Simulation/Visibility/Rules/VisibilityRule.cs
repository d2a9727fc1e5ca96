/*
 * Base for visibility rules. It stores the Game and resolves the visibility and core domains once,
 * and every rule reports itself as enabled.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility.Rules {
	internal abstract class VisibilityRule : IIdentifiesIfEnabled {

		public abstract void EnsureCorrect();

		protected Game Game { get; private set; }
		protected VisibilityDom VisibilityDom { get; private set; }
		protected CoreDom CoreDom { get; private set; }

		public bool IsEnabled { get { return true; } }

		/// <summary>
		/// The base constructor runs first, so subclasses can use CoreDom and Game to subscribe to
		/// events in their own constructors.
		/// </summary>
		public VisibilityRule(Game game) {
			Game = game;
			VisibilityDom = Game.Domains.Get<VisibilityDom>();
			CoreDom = Game.Domains.Get<CoreDom>();
		}
	}
}
